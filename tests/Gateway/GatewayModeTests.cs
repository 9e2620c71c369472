/*
 * Checks how DiverGate settles its mode when the link's first answer is silence. Each DiverGate is
 * built on a ScriptedConnection that plays back one fixed reply per write, so the writes and reads
 * its constructor makes decide Mode and Identified.
 */
using System;
using System.Collections.Generic;
using ALTALIX.Diver.Devices;
using ALTALIX.Diver.Interfaces;
using Xunit;

namespace Tests.Gateway
{
    public class GatewayModeTests
    {
        /// <summary>A link on which each write is answered by the next scripted reply (null: silence).</summary>
        private class ScriptedConnection : IConnection
        {
            private readonly Queue<byte[]> replies;
            private byte[] pending;

            public ScriptedConnection(params byte[][] replies)
            {
                this.replies = new Queue<byte[]>(replies);
            }

            public int DefaultTimeoutInSeconds => 1;
            public bool IsOpen => true;
            public bool DataAvailable => pending != null;
            public string EndPoint => "script";

            public void Write(byte[] data, int offset, int count)
            {
                // A null entry in the script and an empty queue both leave nothing pending, so the
                // next Read returns 0 bytes.
                pending = replies.Count > 0 ? replies.Dequeue() : null;
            }

            public int Read(byte[] buffer, int offset, int count)
            {
                int read = pending?.Length ?? 0;
                // The whole reply is copied from offset whatever count says, so the buffer must
                // have room for it.
                pending?.CopyTo(buffer, offset);
                pending = null;
                return read;
            }

            public int Read(byte[] buffer, int offset, int count, int timeOutInSeconds) => Read(buffer, offset, count);
            public void Close() { }
            public void Dispose() { }
        }

        [Fact]
        public void GatewaySilentOnTheFirstEscapeIsAskedAgain()
        {
            // Silence first, then a five-byte reply: Mode can only reach Command if the
            // constructor writes again after the silent turn.
            Assert.Equal(DiverGateMode.Command, new DiverGate(new ScriptedConnection(null, new byte[] { 0xAB, 0xF0, 0x00, 0x02, 0xCD })).Mode);

            // The same script with the second reply cut to three bytes leaves the gateway Unkown
            // and unidentified.
            var gate = new DiverGate(new ScriptedConnection(null, new byte[] { 0xAB, 0xF0, 0x00 }));
            Assert.Equal(DiverGateMode.Unkown, gate.Mode);
            Assert.False(gate.Identified);
        }
    }
}
