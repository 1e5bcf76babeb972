using System;

namespace LorroZo.Sockets
{
    [Serializable()]
    public class TELTANORCommandPacket : TELTANORDataPacketBase
    {
        TELTANORCommandInfo _commandInfo;

        public TELTANORCommandPacket(TELTANORPacketTypes packetType, string msg) : base(packetType)
        {
            _commandInfo = new TELTANORCommandInfo(msg);
        }

        public TELTANORCommandPacket(TELTANORPacketTypes packetType, string appName, string moduleName,
            string taskName, string cmd, string opt, string sts, string msg, bool encrypt = false,
            bool compress = false) : base(packetType)
        {
            _commandInfo = new TELTANORCommandInfo(appName, moduleName, taskName, cmd, opt, sts,
                msg, encrypt, compress);
        }

        public TELTANORCommandPacket(TELTANORPacketTypes packetType, TELTANORCommandInfo info)
            : base(packetType)
        {
            _commandInfo = info;
        }

        public TELTANORCommandPacket(TELTANORPacketTypes packetType, string appName, string moduleName,
            string taskName, string cmd, string opt, string sts, string msg, bool encrypt,
            bool compress, string database, string record_name) : base(packetType)
        {
            _commandInfo = new TELTANORCommandInfo(appName, moduleName, taskName, cmd, opt, sts,
                msg, encrypt, compress, database, record_name);
        }

        public TELTANORCommandInfo CommandInfo
        {
            get { return _commandInfo; }
            set { _commandInfo = value; }
        }

        public string Message
        {
            get
            {
                if (_commandInfo != null)
                {
                    return _commandInfo.Message;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string Cmd
        {
            get
            {
                if (_commandInfo != null)
                {
                    return _commandInfo.Cmd;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string Opt
        {
            get
            {
                if (_commandInfo != null)
                {
                    return _commandInfo.OPT;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string Status
        {
            get
            {
                if (_commandInfo != null)
                {
                    return _commandInfo.Status;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public override byte[] ReadPacketBytes()
        {
            return (modGlobal.StringToByteArrayASCII(_commandInfo.ToStringForServer()));
        }

        public override string ReadPacketString()
        {
            return this._commandInfo.ToString();
        }
    }
}
