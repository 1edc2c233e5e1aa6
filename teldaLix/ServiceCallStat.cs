/*
 * Pairs a request type number with its call count. Write dumps both unlabelled as decimal lines
 * between begin and end markers.
 */
using System;
using System.IO;

namespace teldaLix
{
    public struct ServiceCallStat
    {
        public UInt32 m_RequestType;
        public Int64 m_CallCount;

        public void Write(System.IO.StreamWriter stream)
        {
            stream.WriteLine("Begin - ServiceCallStat");

            stream.WriteLine(m_RequestType.ToString());
            stream.WriteLine(m_CallCount.ToString());

            stream.WriteLine("End - ServiceCallStat");
        }
    }
}
