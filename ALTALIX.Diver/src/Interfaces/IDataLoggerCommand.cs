using ALTALIX.Diver.Communication;
using System;
using System.Linq;

namespace ALTALIX.Diver.Interfaces
{
    /// <summary>
    /// Represents a Datalogger command interface
    /// </summary>
    public interface IDataLoggerCommand
    {
        /// <summary>
        /// Command name
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Unique Command Code
        /// </summary>
        Char CommandCode { get; }

        /// <summary>
        /// Number of byte For the data field
        /// </summary>
        byte DataFieldSize { get; }

        /// <summary>
        /// Gets the command for accessing diver
        /// </summary>
        String DiverCommand { get; }

        /// <summary>
        /// Gets the supported datalogger type.
        /// </summary>
        DataLoggerType SupportedDataLoggerType { get; }

        /// <summary>
        /// Request Type
        /// </summary>
        RequestType RequestType { get; }

        /// <summary>
        /// Create the request from supplied parameter
        /// </summary>
        /// <param name="parameter">Parameter used to create request</param>
        /// <returns></returns>
        DiverFrame CreateRequest(Object parameter);

        /// <summary>
        /// Creates a response object using the suplied diver frame
        /// corresponding to the underlying response
        /// </summary>
        /// <param name="diverFrame"></param>
        /// <returns></returns>
        Object GetResponseData(DiverFrame diverFrame);       
    }
}
