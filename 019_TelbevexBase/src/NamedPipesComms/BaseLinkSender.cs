/*
 * Sends one message over a named pipe for the current user and reports whether the listener
 * answered with its success string.
 */
using System;
using System.IO.Pipes;

namespace Telbevex.Base.NamedPipesComms
{
    public class BaseLinkSender
    {
        public static bool Send(string PipeName, string Message)
        {
            NamedPipeClientStream cl = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut, PipeOptions.CurrentUserOnly);

            // No listener within 50 ms means nobody is there to receive the message.
            try
            {
                cl.Connect(50);
            }
            catch (Exception)
            {
                return false;
            }

            if (!cl.IsConnected)
                return false;

            BasicPayloadString bm = new BasicPayloadString(cl);

            bm.WriteString(Message);

            // Blocks until the listener replies; BasicPayloadString frames both directions with a
            // two-byte length prefix.
            string ResponseMsg = bm.ReadString();

            cl.Close();
            cl = null;

            // Any other reply, including an empty one, counts as failure.
            if (ResponseMsg == BaseLinkListener.SuccessfulTransmission)
                return true;

            return false;
        }
    }
}
