using System;
using System.Threading.Tasks;
// for inter-process communication
using System.IO;
using System.IO.Pipes;


namespace Telbevex.Base.NamedPipesComms
{
    /// <summary>
    /// Serves one message per connection and then listens again with a new server stream. It stops
    /// after the first failure or Close().
    /// </summary>
    public class BaseLinkListener
    {
        /// <summary>
        /// Signals that a message has been received.
        /// </summary>
        public event EventHandler MessageReceived;

        // this is where we find what actually came in down the pipe!
        public string LatestMessage { get; private set; }


        // Set up in the Listen() to allow the thread to be closed.
        NamedPipeServerStream m_Host;

        // Have to do that close!
        public void Close()
        {
            try
            {
                // Close() may race with Listen() on another thread; any error while closing is
                // ignored, and the field is always cleared.
                if (null != m_Host)
                {
                    m_Host.Close();
                }
            }
            catch (Exception)
            { }
            finally
            {
                m_Host = null;
            }
        }

        /// <summary>
        /// A one way listener for inter-app communication
        /// </summary>
        /// <returns>The listening task</returns>
        public async Task Listen()
        {
            // Set only after a full read, event and reply. Any failure therefore ends the
            // listening loop.
        listen:
            bool keepListening = false;


            // Create a new named object first!
            m_Host = new NamedPipeServerStream(uri, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.CurrentUserOnly);
            // WaitForConnection blocks this thread until a sender connects. A Close() from
            // elsewhere ends the wait with an exception that the outer catch absorbs.
            try
            {
                // Wait for a sender (use m_Host object to allow for closing)
                m_Host.WaitForConnection();
                try
                {
                    // Both sides must use BasicPayloadString framing, or the length prefix is
                    // misread.
                    BasicPayloadString svr = new BasicPayloadString(m_Host);

                    // LatestMessage is set before the event fires, so handlers read it from the
                    // listener; the event arguments are null.
                    LatestMessage = svr.ReadString();

                    // store the message - pass it to the interested 
                    // party via an event handler and send a sucess flag
                    // back to the sender indicating we recieved it.
                    MessageReceived?.Invoke(this, null);

                    // respond so the client knows we got it
                    svr.WriteString(SuccessfulTransmission);

                    keepListening = true;
                }
                catch (IOException e)
                {
                    // The sender then gets no success reply and its Send returns false.
                    System.Console.WriteLine("ERROR: {0}", e.Message);
                }
                finally
                {
                    // The stream is closed after every message; maxNumberOfServerInstances 1 lets
                    // the next Listen create the pipe again.
                    m_Host.Close();
                }
            }
            catch (Exception)
            {
                // The listener went away under us (Close() from another thread, or shutdown);
                // nothing to do here.
                m_Host = null;
            }

            // once a message is recieved the listener must be restarted
            if (keepListening)
            {
                await Task.Yield();
                goto listen;
            }
        }

        /// <summary>
        /// The name of the pipe being listened to.
        /// </summary>
        public const string uri = "net.pipe://localhost/activityexchange";

        // the string we will send back to the sender 
        // when the message has been received
        public const string SuccessfulTransmission = "Success!";
    }
}
