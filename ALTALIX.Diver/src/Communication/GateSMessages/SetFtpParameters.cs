/*
 * Stores FTP settings on the gateway with opcode 37, sending host, port, username, password and
 * folder as fixed-width NUL-padded fields.
 */
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class SetFtpParameters : CommandModeMessage
    {
        #region Constants
        public new const ushort OPCODE = 37;
        #endregion

        #region Constructors
        /// <summary>
        /// Set the ftp paramters
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="folder"></param>
        public SetFtpParameters(string host, ushort port, string folder) : this(host,port,folder, null, null)
        { }

        public SetFtpParameters(string host, ushort port, string folder, string username, string password) : base(OPCODE,
            new System.Collections.Generic.List<ParameterDefinition>())
        {
            // The fields are 30, 2, 30, 30 and 60 bytes. All five are always sent, and a missing
            // username or password goes out as 30 NULs.
            SetParameters(
                new System.Collections.Generic.List<byte[]>
                {   EndianBitConverter.Little.GetBytes(host.PadRight(30, '\0')),
                    EndianBitConverter.Little.GetBytes(port),
                    EndianBitConverter.Little.GetBytes((username != null ? username : "").PadRight(30, '\0')),
                    EndianBitConverter.Little.GetBytes((password != null ? password : "").PadRight(30, '\0')),
                    EndianBitConverter.Little.GetBytes(folder.PadRight(60, '\0'))});
            // Third and Fourth are set only when a username or password is given. With the
            // three-argument constructor the bitmask therefore marks parameters one, two and five,
            // while the padded placeholders are still sent.
            BitMask = (CommandParameter)
                (CommandParameter.First | CommandParameter.Second |
                (username != null ? CommandParameter.Third : 0) |
                (password != null? CommandParameter.Fourth : 0) | CommandParameter.Fifth);
        }

        #endregion
    }
}
