using Xunit;

namespace LorroZo.Sockets.Tests
{
    public class PacketTests : GlobalStateTest
    {
        [Fact]
        public void CommandPacketWritesFixedWidthLayoutAndReadsItBack()
        {
            modGlobal.GlobalSocketKeys.StartSentinel = "{#S#";
            modGlobal.GlobalSocketKeys.EndSentinel = "#E#}";
            var packet = new TELTANORCommandPacket(TELTANORDataPacketBase.TELTANORPacketTypes.ApplicationCommand,
                "QCC", "MOD", "TASK", "7", "3", "0", "Hello", false, false, "DB", "REC");

            string text = packet.ReadPacketString();

            Assert.Equal("{#S#" + "QCC " + " " + "MOD     " + " " + "TASK            " + "07" + "03" + "00" + "N" + "X"
                + new string(' ', 36) + "0119" + "    " + "DB      " + "REC             " + "Hello" + "#E#}", text);
            var info = new TELTANORCommandInfo(text);
            Assert.Equal(new[] { "QCC ", "MOD     ", "TASK            ", "07", "03", "00", "N", "X", "0119", "DB      ", "REC             ", "Hello" },
                new[] { info.Task_App, info.Task_Module, info.Task_Task, info.Cmd, info.OPT, info.Status, info.Encrypt, info.CompressData, info.Rec_Size, info.Database, info.Record_Name, info.Message });
        }

        [Fact]
        public void ShortMessageGoesToServerUnencryptedAndUncompressed()
        {
            var info = new TELTANORCommandInfo("QCC", "QCC", "GENERAL", "05", "01", "", "short", true, true);

            string text = info.ToStringForServer();

            Assert.Equal("NN", text.Substring(36, 2));
            Assert.EndsWith("short", text);
        }

        [Fact]
        public void EncryptedCommandLeavesEncryptedAndReadsBackClear()
        {
            modGlobal.GlobalSocketKeys.KeyString1 = "FIRSTKEY01";
            modGlobal.GlobalSocketKeys.KeyString2 = "SECOND  ";
            var packet = new TELTANORCommandPacket(TELTANORDataPacketBase.TELTANORPacketTypes.ApplicationCommand,
                "QCC", "QCC", "GENERAL", "05", "01", "", "A secret message", true, false);

            string sent = modGlobal.ByteArrayToString(packet.ReadPacketBytes());

            Assert.Equal("Y", sent.Substring(36, 1));
            Assert.DoesNotContain("secret", sent);
            Assert.Equal("A secret message", new TELTANORCommandInfo(sent).Message);
        }

        [Fact]
        public void DataPacketWritesAtOffsetAndRefusesOversizedData()
        {
            var packet = new TELTANORCommandPacket(TELTANORDataPacketBase.TELTANORPacketTypes.Data, "");

            Assert.False(packet.WritePacketBytes(new byte[packet.PacketSize + 1], 0));
            Assert.True(packet.WritePacketBytes(new byte[] { 7, 8, 9 }, 10));
            packet.WriteUShort(0x0102, 20);
            packet.WriteUInt(0x01020304, 30);
            packet.WriteString("AB", 40);

            Assert.Equal(new byte[] { 0, 7, 8, 9, 0 }, packet.DataBuffer[9..14]);
            Assert.Equal(new byte[] { 0, 2, 1, 0 }, packet.DataBuffer[19..23]);
            Assert.Equal(new byte[] { 0, 4, 3, 2, 1, 0 }, packet.DataBuffer[29..35]);
            Assert.Equal(new byte[] { 0, 65, 66, 0 }, packet.DataBuffer[39..43]);
        }
    }
}
