/*
 * Records a server thread's id, description, whether it was started and its last shutdown check
 * seconds. Write dumps these four values unlabelled, in that order, between begin and end markers.
 */
using System;
using System.IO;

namespace teldaLix
{
    public struct ServerThread
    {
        public UInt32 m_dwThreadId;
        public string m_Description;
        public Boolean m_wasStarted;
        public UInt32 m_LastShutdownCheckSecs;

        public void Write(System.IO.StreamWriter stream)
        {
            stream.WriteLine("Begin - ServerThread");

            stream.WriteLine(m_dwThreadId.ToString());
            stream.WriteLine(m_Description);
            stream.WriteLine(m_wasStarted.ToString());
            stream.WriteLine(m_LastShutdownCheckSecs.ToString());

            stream.WriteLine("End - ServerThread");
        }
    }
}
