/*
 * Describes one file session by connection id, host, file and whether it is writable. Write dumps
 * these four values unlabelled, one per line, between begin and end markers.
 */
using System;
using System.IO;

namespace teldaLix
{
    // The struct corresponding to the unmanaged code counterpart.
    public struct FileSession
    {
        public Int32 m_ConnectionId;
        public string m_Host;
        public string m_File;
        public bool m_fWritable;

        public void Write(System.IO.StreamWriter stream)
        {
            stream.WriteLine("Begin - FileSession");

            stream.WriteLine(m_ConnectionId.ToString());
            stream.WriteLine(m_Host);
            stream.WriteLine(m_File);
            stream.WriteLine(m_fWritable.ToString());

            stream.WriteLine("End - FileSession");
        }
    }
}
