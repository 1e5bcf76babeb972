using System;
using System.Text;

namespace LorroZo.Sockets
{
    [Serializable()]
    public abstract class TELTANORDataPacketBase
    {
        public TELTANORDataPacketBase(TELTANORPacketTypes packetType)
        {
            _dataBuffer = new byte[DEFAULT_PACKET_SIZE + 1];//9001
            _packetSize = DEFAULT_PACKET_SIZE;
            _packetType = packetType;
        }

        public const ushort DEFAULT_PACKET_SIZE = 9000;

        [Serializable()]
        public enum TELTANORPacketTypes : ushort
        {
            Startup = 1,
            ApplicationCommand = 2,
            KeepAlivePulse = 3,
            Command = 4,
            Data = 5
        }

        byte[] _dataBuffer;
        ushort _packetSize;
        TELTANORPacketTypes _packetType;

        public abstract byte[] ReadPacketBytes();

        public abstract string ReadPacketString();

        public virtual bool WritePacketBytes(byte[] packetData, int offset)
        {
            bool rtnval = false;
            try
            {
                if (packetData.Length <= this._packetSize)
                {
                    System.Buffer.BlockCopy(packetData, 0, _dataBuffer,
                    offset, packetData.Length);
                    rtnval = true;
                }
            }
            catch (Exception)
            {
            }
            return rtnval;
        }

        public void WriteUShort(ushort val, int offset)
        {
            byte[] bits = BitConverter.GetBytes(val);
            System.Buffer.BlockCopy(bits, 0, _dataBuffer, offset, bits.Length);
        }

        public void WriteUInt(uint val, int offset)
        {
            byte[] bits = BitConverter.GetBytes(val);
            System.Buffer.BlockCopy(bits, 0, _dataBuffer, offset, bits.Length);
        }

        public void WriteString(string msg, int offset)
        {
            byte[] bits = modGlobal.StringToByteArrayASCII(msg);
            System.Buffer.BlockCopy(bits, 0, _dataBuffer, offset, bits.Length);
        }

        public override string ToString()
        {
            string rtnval = string.Empty;

            try
            {
                rtnval = Enum.GetName(typeof(TELTANORPacketTypes), PacketType);
                rtnval = "(" + rtnval + ")" + this.ReadPacketString();
            }
            catch (Exception)
            {
            }
            return rtnval;
        }

        public byte[] DataBuffer
        {
            get { return _dataBuffer; }
        }

        public ushort PacketSize
        {
            get { return _packetSize; }
        }

        public TELTANORPacketTypes PacketType
        {
            get { return _packetType; }
        }
    }
}
