using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace LorroZo.Sockets
{
    public static class modGlobal
    {
        internal const int THREAD_SLEEP_INTERVAL = 0;
        internal const int SERVER_THREAD_SLEEP_INTERVAL = 0;

        [DllImport("TELTANOREncrypt.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern Int64 TELTANOREncryptString(String Salt, byte[] from, [In, Out] byte[] into, ref Int64 slen,
String strEN_KeyString1, String strEN_KeyString2);

        [DllImport("TELTANOREncrypt.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern Int64 TELTANORDecryptString(String Salt, byte[] from, [In, Out] byte[] into, ref Int64 slen,
String strEN_KeyString1, String strEN_KeyString2);
        internal static SortedList<int, string> EncryptionKeys = new SortedList<int, string>();

        internal static LorroZo.Sockets.GlobalObjects.TCPSocketKeys GlobalSocketKeys = new LorroZo.Sockets.GlobalObjects.TCPSocketKeys();

        static modGlobal()
        {
            // Strings.Chr and Strings.Asc need the Windows code pages for characters above 127
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        internal static string GetFixedLengthString(string theString, int totalLength, char paddingChar, bool PadRight = true)
        {
            string retVal = string.Empty;
            if (theString == null)
            {
                // if our input is null, just repeat the padding character totalLength times
                retVal = new string(paddingChar, totalLength);
            }
            else
            {
                try
                {
                    if (PadRight)
                    {
                        retVal = theString.PadRight(totalLength, paddingChar);
                    }
                    else
                    {
                        retVal = theString.PadLeft(totalLength, paddingChar);
                    }

                }
                catch (Exception)
                {

                }
            }
            return retVal;
        }

        internal static string Compress(string strStringin, ref string strCompLen4)
        {
            int i = 0;
            int intStreak = 0;
            bool blnInStreak = false;
            string strTemp = "";
            int intCounter = 0;
            int intSenderLength = 0;

            intSenderLength = Strings.Len(Strings.RTrim(strStringin));
            if (intSenderLength == 0)
            {
                strCompLen4 = "0003";
                return "  \x0003";
            }
            for (i = 1; i <= intSenderLength; i++)
            {
                if (Operators.CompareString(Strings.Mid(strStringin, i, 1), Strings.Mid(strStringin, i + 1, 1), false) == 0 & intStreak < 255)
                {
                    if (!blnInStreak)
                    {
                        strTemp = strTemp + Strings.Mid(strStringin, i, 2);
                        intStreak = 0;
                        intCounter += 2;
                        blnInStreak = true;
                    }
                    else
                    {
                        intStreak += 1;
                    }
                }
                else if (blnInStreak)
                {
                    strTemp += Conversions.ToString(Strings.Chr(intStreak));
                    intStreak = 0;
                    intCounter += 1;
                    blnInStreak = false;
                }
                else
                {
                    strTemp += Strings.Mid(strStringin, i, 1);
                    intCounter += 1;
                }
            }
            strCompLen4 = intCounter.ToString().PadLeft(4, '0');
            return strTemp;
        }

        internal static string Decompress(ref string strStringin, ref int intTextLen)
        {
            int i = 0;
            int intStreak = 0;
            string strTemp = "";

            if (Strings.Len(strStringin) < intTextLen | intTextLen < 1)
            {
                return " ";
            }

            for (i = 1; i <= intTextLen; i++)
            {
                if (Operators.CompareString(Strings.Mid(strStringin, i, 1), Strings.Mid(strStringin, i + 1, 1), false) == 0)
                {
                    strTemp = strTemp + Strings.Mid(strStringin, i, 2);
                    intStreak = Strings.Asc(Strings.Mid(strStringin, i + 2, 1));
                    strTemp = strTemp + new string(Conversions.ToChar(Strings.Mid(strStringin, i, 1)), intStreak);
                    i += 2;
                }
                else
                {
                    strTemp = strTemp + Strings.Mid(strStringin, i, 1);
                }
            }
            return strTemp;
        }

        ///<summary>This function processes an encryption key file line </summary>
        ///<param>CmdString This contains the key line to parse</param>
        ///<returns>None</returns>
        internal static void Process_Key_File(string CmdIn, string cmdOption, string CmdString)
        {
            try
            {
                switch (Conversions.ToLong(cmdOption))
                {
                    case 1:
                        GlobalSocketKeys.KeyIndex1 = 1;
                        string strTemp = "";
                        try
                        {
                            strTemp = Strings.Mid(CmdString, 1, 10);
                        }
                        catch (Exception)
                        {

                        }
                        EncryptionKeys.Add(GlobalSocketKeys.KeyIndex1, strTemp);
                        break;
                    case 2:
                        GlobalSocketKeys.KeyIndex1 += 1;
                        string strTemp1 = "";
                        try
                        {
                            strTemp1 = Strings.Mid(CmdString, 1, 8) + "  ";
                        }
                        catch (Exception)
                        {

                        }
                        EncryptionKeys.Add(GlobalSocketKeys.KeyIndex1, strTemp1);
                        break;
                    case 3:
                        foreach (var Key in EncryptionKeys)
                        {
                            var tempKey = "\r\nEncryption Key:" + Key.Key.ToString() + "\tEncryption Value:" + Key.Value;
                        }
                        break;
                    case 4:
                        {
                            SetKey(Conversions.ToInteger(Strings.Mid(CmdString, 1, 4)), Conversions.ToInteger(Strings.Mid(CmdString, 5, 4)));
                            break;
                        }
                }
            }
            catch (Exception)
            {

            }
        }

        ///<summary>This function strips sentinels from the start/end of a command string</summary>
        ///<param>S This contains the string to clean up</param>
        ///<returns>The stripped string</returns>
        internal static string StripSentinels(string S)
        {
            string strValue = "";
            int strLength = 0;

            strLength = Strings.Len(S) - (Strings.Len(modGlobal.GlobalSocketKeys.StartSentinel) + Strings.Len(modGlobal.GlobalSocketKeys.EndSentinel));
            if (strLength <= 0)
            {
                strValue = S;
            }
            else if (Operators.CompareString(modGlobal.GlobalSocketKeys.StartSentinel, null, false) != 0)
            {
                if (Operators.CompareString(modGlobal.GlobalSocketKeys.EndSentinel, null, false) != 0)
                {
                    strValue = Strings.Mid(S, Strings.Len(modGlobal.GlobalSocketKeys.StartSentinel) + 1, strLength);
                }
                else
                {
                    strValue = Strings.Mid(S, Strings.Len(modGlobal.GlobalSocketKeys.StartSentinel) + 1);
                }
            }
            else if (Operators.CompareString(modGlobal.GlobalSocketKeys.EndSentinel, null, false) != 0)
            {
                strValue = Strings.Mid(S, 1, strLength);
            }
            else
            {
                strValue = S;
            }
            return strValue;
        }

        internal static void AddToLog(ref string strText)
        {
            if (System.IO.File.Exists(System.Environment.GetEnvironmentVariable("APPDATA") + "\\teltanor\\log\\LOGGINGON.txt"))
            {
                try
                {
                    string fNameYmd = Strings.Format(DateAndTime.Now, "yyyyMMdd");

                    String fileName = LorroZo.Sockets.My.MyProject.Application.Info.AssemblyName + "_" + fNameYmd + ".txt";
                    string fname = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath) + "\\log\\";
                    fname = new Uri(fname).LocalPath;
                    if (!System.IO.Directory.Exists(fname))
                    {
                        System.IO.Directory.CreateDirectory(fname);
                    }
                    fname = fname + fileName;

                    if (System.IO.File.Exists(fname))
                    {
                        using (System.IO.StreamWriter outputFile = System.IO.File.AppendText(fname))
                        {
                            outputFile.WriteLine(strText);
                        }
                    }
                    else
                    {
                        using (System.IO.StreamWriter outputFile = System.IO.File.CreateText(fname))
                        {
                            outputFile.WriteLine(strText);
                        }

                    }
                }
                catch (Exception)
                {
                }
            }
        }

        internal static void SetKey(int inkey1, int inkey2)
        {
            try
            {
                int outkey1 = 0;
                if (inkey1 + GlobalSocketKeys.KeyIndex1 > GlobalSocketKeys.NumKeys)
                {
                    outkey1 = inkey1 + GlobalSocketKeys.KeyIndex1 - GlobalSocketKeys.NumKeys;
                }
                else if (inkey1 + GlobalSocketKeys.KeyIndex1 <= GlobalSocketKeys.NumKeys)
                {
                    outkey1 = inkey1 + GlobalSocketKeys.KeyIndex1;
                }
                outkey1 = outkey1 + 1;
                GlobalSocketKeys.KeyString1 = EncryptionKeys[outkey1];

                int outkey2 = 0;
                if (inkey2 + GlobalSocketKeys.KeyIndex2 > GlobalSocketKeys.NumKeys)
                {
                    outkey2 = inkey2 + GlobalSocketKeys.KeyIndex2 - GlobalSocketKeys.NumKeys;
                }
                else if (inkey2 + GlobalSocketKeys.KeyIndex2 <= GlobalSocketKeys.NumKeys)
                {
                    outkey2 = inkey2 + GlobalSocketKeys.KeyIndex2;
                }
                outkey2 = outkey2 + 1;
                GlobalSocketKeys.KeyString2 = EncryptionKeys[outkey2];
            }
            catch (Exception)
            {

            }
        }

        ///<summary>This function encrypts a string </summary>
        ///<param>stringToBeEncrypted This is the string you want to encrypt</param>
        ///<param>opEncryptedString This is the output string</param>
        ///<returns>-1 if failed, 0 if successful</returns>
        internal static Int64 EncryptString(string stringToBeEncrypted, ref string opEncryptedString, string encryptionKey1, string encryptionKey2)
        {
            Int64 Sval = -1;
            try
            {
                int saltValue;
                using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
                {
                    byte[] saltBytes = new byte[4];
                    rng.GetBytes(saltBytes);
                    saltValue = (int)(BitConverter.ToUInt32(saltBytes, 0) % 100000000u);
                }
                string salt1 = saltValue.ToString();
                salt1 = salt1.PadLeft(8, '0');

                //Determine how big the output string needs to be, based on the fact that
                //the encryption DLL works on 8 byte chunks
                Int64 NoBytes = (Strings.Len(stringToBeEncrypted) + 7) / 8 * 8;
                int strLen = Strings.Len(stringToBeEncrypted);
                string unencrypted = new string(' ', checked((int)NoBytes));
                unencrypted = Strings.Mid(stringToBeEncrypted, 1, strLen) + unencrypted.Substring(strLen);

                string encrypted = new string('\0', checked((int)NoBytes));

                try
                {
                    byte[] into = StringToByteArrayASCII(encrypted);
                    Sval = TELTANOREncryptString(salt1, StringToByteArrayASCII(unencrypted), into, ref NoBytes, encryptionKey1, encryptionKey2);
                    encrypted = ByteArrayToString(into);
                    //finally add the length of the text onto the front
                    opEncryptedString = strLen.ToString().PadLeft(4, '0') + salt1 + encrypted;
                }
                catch (Exception)
                {

                }
            }
            catch (Exception)
            {

            }
            return Sval;
        }

        ///<summary>This function decrypts a string </summary>
        ///<param>OriginalString This is the string you want to decrypt</param>
        ///<param>DecryptedString This is the output string</param>
        ///<param>DecryptedStringLength This is the length of the decoded string</param>
        ///<returns>-1 if failed, 0 if successful</returns>
        internal static int DecryptString(string OriginalString, ref string DecryptedString, ref int DecryptedStringLength, string encryptionKey1, string encryptionKey2)
        {
            Int64 Sval = -1;
            try
            {
                DecryptedStringLength = (int)System.Math.Round(Conversion.Val(Strings.Mid(OriginalString, 1, 4)));
                Int64 intLength = (DecryptedStringLength + 7) / 8 * 8;
                string Salt1 = Strings.Mid(OriginalString, 5, 8);
                string sTemp = Strings.Mid(OriginalString, 13, (int)intLength);
                if (sTemp.Length < intLength)
                {
                    // The cipher text is shorter than its length prefix announces
                    return -1;
                }
                DecryptedString = new string(' ', checked((int)intLength));

                try
                {
                    byte[] into = StringToByteArrayASCII(DecryptedString);
                    Sval = TELTANORDecryptString(Salt1, StringToByteArrayASCII(sTemp), into, ref intLength, encryptionKey1, encryptionKey2);
                    DecryptedString = ByteArrayToString(into).Substring(0, DecryptedStringLength);
                }
                catch (Exception)
                {

                }
            }
            catch (Exception)
            {

            }
            return (int)Sval;
        }

        ///<summary>This function converts a byte[] object into a string </summary>
        ///<param>byteArray This is the array you want to convert</param>
        ///<returns>The equivalent string</returns>
        internal static string ByteArrayToString(byte[] byteArray)
        {
            var retVal = string.Empty;
            try
            {
                if (byteArray == null) { return retVal; }
                var sb = new StringBuilder(byteArray.Length);
                Array.ForEach(byteArray, b => sb.Append(Strings.Chr(b)));
                retVal = sb.ToString();
            }
            catch (Exception)
            {

            }
            return retVal;
        }

        ///<summary>This function converts a string to a byte[]object</summary>
        ///<param>str This is a string we want to convert to a byte[]object</param>
        ///<returns>The equivalent byte array</returns>
        internal static byte[] StringToByteArrayASCII(string str)
        {
            byte[] retVal = null;
            if (str != null)
            {
                try
                {
                    retVal = new byte[str.Length];
                    int i = 0;
                    Array.ForEach(str.ToCharArray(), c => retVal[i++] = Convert.ToByte(Strings.Asc(c)));
                }
                catch (Exception)
                {

                }
            }
            return retVal;
        }


    }
}
