/*
 * Holds two memory figures, working set size and private usage. Write dumps them unlabelled as
 * decimal lines between begin and end markers.
 */
using System;
using System.IO;

namespace teldaLix
{
    public struct MemUsage
    {
        public UInt32 m_WorkingSetSize;
        public UInt32 m_PrivateUsage;

        public void Write(System.IO.StreamWriter stream)
        {
            stream.WriteLine("Begin - MemUsage");

            stream.WriteLine(m_WorkingSetSize.ToString());
            stream.WriteLine(m_PrivateUsage.ToString());

            stream.WriteLine("End - MemUsage");
        }
    }
}
