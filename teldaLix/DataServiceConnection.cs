/*
 * Carries one data-service connection's id, IP, connected seconds, user, dataset and type. Write
 * dumps these unlabelled, one per line, between begin and end markers.
 */
using System;
using System.IO;

namespace teldaLix
{
    // The struct corresponding to the unmanaged code counterpart.
    public struct DataServiceConnection
    {
        public UInt32 m_Id;
        public string m_Ip;
        public UInt32 m_ConnectedSecs;
        public string m_User;
        public string m_Dataset;
        public string m_Type;

        /// <summary>
        /// Values carry no labels, so the order of these calls defines the layout of the dump.
        /// </summary>
        public void Write(System.IO.StreamWriter stream)
        {
            stream.WriteLine("Begin - DataServiceConnection");

            stream.WriteLine(m_Id.ToString());
            stream.WriteLine(m_Ip);
            stream.WriteLine(m_ConnectedSecs.ToString());
            stream.WriteLine(m_User);
            stream.WriteLine(m_Dataset);
            stream.WriteLine(m_Type);

            stream.WriteLine("End - DataServiceConnection");
        }
    }
}
