/*
 * Builds a fixed-size dialog with five labelled rows and a Guide check box, and fills them from
 * Settings.Default. On OK it writes every field back before the dialog closes. Callers read Path
 * and Unit after showing it, and Cancel leaves the settings untouched.
 */
using System;
using System.Windows.Forms;
using Selreto.Properties;

namespace Selreto.Component.Test
{
    /// <summary>
    /// Asks for a new stage: folder, file name, description, stage number, guide and unit. The
    /// fields start from the settings and are stored back on OK. Path is the stage's file path
    /// without extension: Folder\FileName_Stage_Description.
    /// </summary>
    public class NewStageForm : Form
    {
        private readonly TextBox folderBox = new TextBox();
        private readonly TextBox fileNameBox = new TextBox();
        private readonly TextBox descriptionBox = new TextBox();
        private readonly NumericUpDown stageBox = new NumericUpDown();
        private readonly CheckBox guideBox = new CheckBox();
        private readonly ComboBox unitBox = new ComboBox();

        public NewStageForm()
        {
            Text = "Create a New Stage";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(360, 230);

            folderBox.Text = Settings.Default.Folder;
            fileNameBox.Text = Settings.Default.FileName;
            descriptionBox.Text = Settings.Default.Description;
            // Maximum is raised before Value is set because NumericUpDown throws when Value falls
            // outside Minimum (0 by default) and Maximum. The stored stage is clamped as well, so
            // 1200 shows as 999 and -5 as 0.
            stageBox.Maximum = 999;
            stageBox.Value = Math.Max(0, Math.Min(999, Settings.Default.Stage));
            guideBox.Text = "Guide";
            guideBox.Checked = Settings.Default.Guide;
            unitBox.DropDownStyle = ComboBoxStyle.DropDownList;
            unitBox.Items.AddRange(new object[] { "inch", "mm" });
            // Any stored unit other than exactly "mm" shows as inch.
            unitBox.SelectedItem = Settings.Default.Unit == "mm" ? "mm" : "inch";

            AddRow(0, "Folder", folderBox);
            AddRow(1, "File Name", fileNameBox);
            AddRow(2, "Description", descriptionBox);
            AddRow(3, "Stage", stageBox);
            AddRow(4, "Unit", unitBox);
            // Placed in the slot a sixth row's field would take: 10 + 5 * 30 = 160.
            guideBox.SetBounds(110, 160, 230, 20);
            Controls.Add(guideBox);

            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            ok.SetBounds(180, 195, 80, 25);
            // Store runs on the click, before the OK button's DialogResult closes the dialog.
            // Cancel has no handler, so it stores nothing.
            ok.Click += (s, e) => Store();
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            cancel.SetBounds(270, 195, 80, 25);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string Path
        {
            // For Folder C:\Work, File Name Part, Stage 3 and Description Rough this gives
            // C:\Work\Part_3_Rough. The underscores are added even when a part is empty.
            get { return System.IO.Path.Combine(folderBox.Text, fileNameBox.Text + "_" + stageBox.Value + "_" + descriptionBox.Text); }
        }

        public string Unit
        {
            // Always inch or mm, because the list is drop-down only and an item is selected in the
            // constructor.
            get { return (string)unitBox.SelectedItem; }
        }

        private void AddRow(int row, string label, Control field)
        {
            Label l = new Label { Text = label };
            // Rows are 30 apart, and each label sits 2 below its field's top.
            l.SetBounds(10, 12 + row * 30, 95, 20);
            field.SetBounds(110, 10 + row * 30, 240, 20);
            Controls.Add(l);
            Controls.Add(field);
        }

        private void Store()
        {
            Settings.Default.Folder = folderBox.Text;
            Settings.Default.FileName = fileNameBox.Text;
            Settings.Default.Description = descriptionBox.Text;
            // The box's range of 0 to 999 always fits an int.
            Settings.Default.Stage = (int)stageBox.Value;
            Settings.Default.Guide = guideBox.Checked;
            Settings.Default.Unit = Unit;
        }
    }
}
