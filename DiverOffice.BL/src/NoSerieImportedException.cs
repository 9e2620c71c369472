/*
 * Application exception type with the three usual constructors: no arguments, a message, or a
 * message plus the inner exception.
 */
using System;

namespace DiverOffice.BL
{
    public class NoSerieImportedException : ApplicationException
    {
        public NoSerieImportedException()
        {
        }

        public NoSerieImportedException(String strMessage)
            : base(strMessage)
        {
        }

        public NoSerieImportedException(String strMessage, Exception inner)
            : base(strMessage, inner)
        {
        }
    }
}
