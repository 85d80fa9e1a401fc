using System;

namespace Selreto
{
    /// <summary>
    /// Each of these derives directly from Exception, so catching SelretoException does not catch
    /// the others.
    /// </summary>
    public class SelretoException : Exception
    {
        public SelretoException(string message) : base(message) { }
    }

    public class BlockException : Exception
    {
        public BlockException(string message) : base(message) { }
    }

    public class MaterialException : Exception
    {
        public MaterialException(string message) : base(message) { }
    }

    public class GeneralException : Exception
    {
        public GeneralException(string message) : base(message) { }
    }
}
