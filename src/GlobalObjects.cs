using System;

namespace LorroZo.Sockets
{
    public class GlobalObjects
    {
        public GlobalObjects() { }

        [Serializable]
        public struct TCPSocketKeys
        {
            public string EncryptionKeyA;
            public string EncryptionKeyB;
            private string _ServerDataType;
            public string StartSentinel;
            public string EndSentinel;
            private string _TELTANORPathDataRoot;
            private string _TELTANORPathDataQCCUser;
            public string SERVER_VERSION;
            public string SERVER_VERSION_INFO;
            public string KeyVersion;
            public int NumKeys;
            public string TELTANORMode;
            public int KeyIndex1;
            public int KeyIndex2;
            public string KeyString1;
            public string KeyString2;
            private string _Username;
            private string _ServerUsername;
            private string _UserDiNo;
            private string _UserYear;
            private string _UserSite;
            public long ConnectionWaitTime;
            public string SessionID;
            public int KeepAliveTime;
            public bool EnableLogging;

            public string ServerDataType
            {
                get { return this._ServerDataType; }
                set { this._ServerDataType = value; }
            }
            public string TELTANORPathDataRoot
            {
                get { return this._TELTANORPathDataRoot; }
                set { this._TELTANORPathDataRoot = value; }
            }
            public string TELTANORPathDataQCCUser
            {
                get { return this._TELTANORPathDataQCCUser; }
                set { this._TELTANORPathDataQCCUser = value; }
            }
            public string Username
            {
                get { return this._Username; }
                set { this._Username = value; }
            }
            public string ServerUsername
            {
                get { return this._ServerUsername; }
                set { this._ServerUsername = value; }
            }
            public string UserDiNo
            {
                get { return this._UserDiNo; }
                set { this._UserDiNo = value; }
            }
            public string UserYear
            {
                get { return this._UserYear; }
                set { this._UserYear = value; }
            }
            public string UserSite
            {
                get { return this._UserSite; }
                set { this._UserSite = value; }
            }

            public int SentinelLength
            {
                get
                {
                    int retVal = 0;
                    if (!(string.IsNullOrEmpty(this.StartSentinel)))
                    {
                        retVal = this.StartSentinel.Length;
                    }
                    return retVal;
                }
            }

            public override string ToString()
            {
                return this.StartSentinel + "~" +
                        this.SERVER_VERSION + "~" +
                        this.SERVER_VERSION_INFO + "~" +
                        this.KeyVersion + "~" +
                        this.NumKeys.ToString() + "~" +
                        this.TELTANORMode + "~" +
                        this.EndSentinel;
            }
        }
    }
}
