namespace ZenraTor.Units.UnitConverter
{
    using System;

    /// <summary>
    /// Handles the unit convert exceptions
    /// </summary>
    public class UnitConvertException : System.ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnitConvertException" /> class.
        /// </summary>
        public UnitConvertException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitConvertException" /> class.
        /// </summary>
        /// <param name="strMessage">Exception message</param>
        public UnitConvertException(string strMessage)
            : base(strMessage)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitConvertException" /> class.
        /// </summary>
        /// <param name="strMessage">Exception message</param>
        /// <param name="inner">Inner exception</param>
        public UnitConvertException(string strMessage, System.Exception inner)
            : base(strMessage, inner)
        {
        }
    }
}
