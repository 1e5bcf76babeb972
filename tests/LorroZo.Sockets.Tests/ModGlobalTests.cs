using Xunit;

namespace LorroZo.Sockets.Tests
{
    public class ModGlobalTests : GlobalStateTest
    {
        [Theory]
        [InlineData("AAAAABBBCDDDDDDDDDE xx", 15)]
        [InlineData("abcdef", 6)]
        public void CompressThenDecompressGivesTheTextBack(string text, int compressedLength)
        {
            string length = "";
            string packed = modGlobal.Compress(text, ref length);
            int count = int.Parse(length);

            Assert.Equal(compressedLength, count);
            Assert.Equal(text, modGlobal.Decompress(ref packed, ref count));
        }

        [Fact]
        public void CompressThenDecompressGivesBackRunsLongerThan127()
        {
            string text = "x" + new string('z', 200) + "y";
            string length = "";
            string packed = modGlobal.Compress(text, ref length);
            int count = int.Parse(length);

            Assert.Equal(5, count);
            Assert.Equal(text, modGlobal.Decompress(ref packed, ref count));
        }

        [Fact]
        public void ByteArrayAndStringConversionsRoundTripAllByteValues()
        {
            byte[] all = new byte[256];
            for (int i = 0; i < all.Length; i++)
            {
                all[i] = (byte)i;
            }

            string text = modGlobal.ByteArrayToString(all);

            Assert.Equal(256, text.Length);
            Assert.Equal(all, modGlobal.StringToByteArrayASCII(text));
        }

        [Fact]
        public void EncryptThenDecryptGivesTheTextBack()
        {
            string encrypted = "";
            string decrypted = "";
            int length = 0;

            Assert.Equal(0, modGlobal.EncryptString("Attack at dawn!", ref encrypted, "FIRSTKEY01", "SECOND  "));
            Assert.DoesNotContain("Attack", encrypted);
            Assert.Equal(0, modGlobal.DecryptString(encrypted, ref decrypted, ref length, "FIRSTKEY01", "SECOND  "));

            Assert.Equal("Attack at dawn!", decrypted);
            Assert.Equal(15, length);
            Assert.Equal(-1, modGlobal.DecryptString(encrypted.Substring(0, 20), ref decrypted, ref length, "FIRSTKEY01", "SECOND  "));
        }

        [Fact]
        public void SetKeyPicksKeysByOffsetAndWrapsPastNumKeys()
        {
            for (int i = 1; i <= 4; i++)
            {
                modGlobal.EncryptionKeys.Add(i, "KEY" + i);
            }
            modGlobal.GlobalSocketKeys.NumKeys = 4;
            modGlobal.GlobalSocketKeys.KeyIndex1 = 1;
            modGlobal.GlobalSocketKeys.KeyIndex2 = 3;

            modGlobal.SetKey(1, 2);

            Assert.Equal("KEY3", modGlobal.GlobalSocketKeys.KeyString1);
            Assert.Equal("KEY2", modGlobal.GlobalSocketKeys.KeyString2);
        }

        [Fact]
        public void StripSentinelsRemovesThemOnlyWhenSet()
        {
            Assert.Equal("{#S#body#E#}", modGlobal.StripSentinels("{#S#body#E#}"));

            modGlobal.GlobalSocketKeys.StartSentinel = "{#S#";
            modGlobal.GlobalSocketKeys.EndSentinel = "#E#}";

            Assert.Equal("body", modGlobal.StripSentinels("{#S#body#E#}"));
        }
    }
}
