using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Text;

namespace LorroZo.Sockets
{
    public class TELTANORCommandInfo : ICloneable
    {
        private string hold_Task_App;
        private string hold_filler1;
        private string hold_Task_Module;
        private string hold_filler2;
        private string hold_Task_Task;
        private string hold_Cmd;
        private string hold_Option;
        private string hold_Status;
        private string hold_Encrypt;
        private string hold_CompressData;
        private string hold_Parm2_1;
        private string hold_Parm2_2;
        private string hold_Parm2_3;
        private string hold_CompressedLength;
        private string hold_Parm4_2;
        private string hold_Parm4_3;
        private string hold_Parm6_1;
        private string hold_Parm6_2;
        private string hold_Parm6_3;
        private string hold_Rec_Size;
        private string hold_Num_Recs;
        private string hold_Database;
        private string hold_Record_Name;
        private string hold_Message;

        public TELTANORCommandInfo()
        {
            hold_Task_App = Strings.Space(4);
            hold_filler1 = Strings.Space(1);
            hold_Task_Module = Strings.Space(8);
            hold_filler2 = Strings.Space(1);
            hold_Task_Task = Strings.Space(16);
            hold_Cmd = Strings.Space(2);
            hold_Option = Strings.Space(2);
            hold_Status = Strings.Space(2);
            hold_Encrypt = Strings.Space(1);
            hold_CompressData = Strings.Space(1);
            hold_Parm2_1 = Strings.Space(2);
            hold_Parm2_2 = Strings.Space(2);
            hold_Parm2_3 = Strings.Space(2);
            hold_CompressedLength = Strings.Space(4);
            hold_Parm4_2 = Strings.Space(4);
            hold_Parm4_3 = Strings.Space(4);
            hold_Parm6_1 = Strings.Space(6);
            hold_Parm6_2 = Strings.Space(6);
            hold_Parm6_3 = Strings.Space(6);
            hold_Rec_Size = Strings.Space(4);
            hold_Num_Recs = Strings.Space(4);
            hold_Database = Strings.Space(8);
            hold_Record_Name = Strings.Space(16);
            hold_Message = string.Empty;
        }

        public TELTANORCommandInfo(string msg) : this()
        {
            this.Parse(msg);
        }

        public TELTANORCommandInfo(string appName, string moduleName, string taskName, string cmd, string opt, string sts, string msg, bool encrypt, bool compress) : this()
        {
            Task_App = appName;
            Task_Module = moduleName;
            Task_Task = taskName;
            Cmd = cmd;
            OPT = opt;
            Status = sts;
            Message = msg;
            Encrypt = encrypt ? "Y" : "X";
            CompressData = compress ? "Y" : "X";
        }

        public TELTANORCommandInfo(string appName, string moduleName, string taskName, string cmd, string opt, string sts, string msg, bool encrypt, bool compress, string database, string record_name) : this()
        {
            Task_App = appName;
            Task_Module = moduleName;
            Task_Task = taskName;
            Cmd = cmd;
            OPT = opt;
            Status = sts;
            Message = msg;
            Encrypt = encrypt ? "Y" : "X";
            CompressData = compress ? "Y" : "X";
            Database = database;
            Record_Name = record_name;
        }

        //Parse the message into it's separate parts.
        private void Parse(string str)
        {
            try
            {
                //Strip off any leading or trailing sentinels
                str = modGlobal.StripSentinels(str);
                Task_App = Strings.Mid(str, 1, 4);
                Task_Module = Strings.Mid(str, 6, 8);
                Task_Task = Strings.Mid(str, 15, 16);
                Cmd = Strings.Mid(str, 31, 2);
                OPT = Strings.Mid(str, 33, 2);
                Status = Strings.Mid(str, 35, 2);
                Encrypt = Strings.Mid(str, 37, 1);
                CompressData = Strings.Mid(str, 38, 1);
                Parm2_1 = Strings.Mid(str, 39, 2);
                Parm2_2 = Strings.Mid(str, 41, 2);
                Parm2_3 = Strings.Mid(str, 43, 2);
                CompressedLength = Strings.Mid(str, 45, 4);
                Parm4_2 = Strings.Mid(str, 49, 4);
                Parm4_3 = Strings.Mid(str, 53, 4);
                Parm6_1 = Strings.Mid(str, 57, 6);
                Parm6_2 = Strings.Mid(str, 63, 6);
                Parm6_3 = Strings.Mid(str, 69, 6);
                Rec_Size = Strings.Mid(str, 75, 4);
                Num_Recs = Strings.Mid(str, 79, 4);
                Database = Strings.Mid(str, 83, 8);
                Record_Name = Strings.Mid(str, 91, 16);
                Message = Strings.Mid(str, 107, str.Length);

                if (Encrypt.Equals("Y"))
                {
                    int keyLength = 0;
                    string decryptedMsg = string.Empty;
                    modGlobal.DecryptString(Message, ref decryptedMsg, ref keyLength, modGlobal.GlobalSocketKeys.KeyString1, modGlobal.GlobalSocketKeys.KeyString2);
                    this.Message = decryptedMsg.Substring(0, keyLength);
                }

                //If we have compressed the message 
                if (CompressData.Equals("Y"))
                {
                    int dataLen = 0;
                    string hold = Message;
                    int cls = Conversions.ToInteger(CompressedLength);
                    string rcs = modGlobal.Decompress(ref hold, ref cls);
                    this.Message = rcs;
                    //Check the size of the message to ensure it's not short
                    if (Information.IsNumeric(Num_Recs))
                    {
                        dataLen = Conversions.ToInteger(Num_Recs);
                    }
                    int recSize = 0;
                    if (Information.IsNumeric(Rec_Size))
                    {
                        recSize = Conversions.ToInteger(Rec_Size);
                    }
                    if (Message.Length < (recSize * dataLen) & (recSize != 0) & (dataLen != 0))
                    {
                        Message = Strings.Left(Message + Strings.Space(recSize * dataLen), recSize * dataLen);
                    }
                    CompressData = "N";
                }
            }
            catch (Exception)
            {
            }
        }

        public string ToStringForServer()
        {
            if ("XN".Contains(Encrypt))
            {
                Encrypt = "N";
            }
            else
            {
                Encrypt = "Y";
            }

            if ("XN".Contains(CompressData))
            {
                CompressData = "N";
            }
            else
            {
                CompressData = "Y";
            }
            CompressData = "N";

            try
            {
                if (Message.Length < 1) { Message = " "; }
            }
            catch (Exception)
            {
                Message = " ";
            }

            if (Message.Length < (3 * 3))
            {
                CompressData = "N";
                Encrypt = "N";
            }

            // The message may go out compressed or encrypted, but stays clear here for a later call
            string clearMessage = Message;

            if (CompressData.Equals("Y"))
            {
                string hold = Message;
                string clen = CompressedLength;
                string rc = modGlobal.Compress(hold, ref clen);
                CompressedLength = clen;
                Message = rc;
            }

            if (Encrypt.Equals("Y"))
            {
                string txt = "";
                if (modGlobal.EncryptString(Message, ref txt, modGlobal.GlobalSocketKeys.KeyString1, modGlobal.GlobalSocketKeys.KeyString2) == -1)
                {
                    Encrypt = "N";
                }
                else
                {
                    Message = txt;
                }
            }

            Rec_Size = (110 + Message.Length + 4).ToString();
            StringBuilder sb = new StringBuilder();
            sb.Append(modGlobal.GlobalSocketKeys.StartSentinel);
            sb.Append(Task_App);
            sb.Append(filler1);
            sb.Append(Task_Module);
            sb.Append(filler2);
            sb.Append(Task_Task);
            sb.Append(Cmd);
            sb.Append(OPT);
            sb.Append(Status);
            sb.Append(Encrypt);
            sb.Append(CompressData);
            sb.Append(Parm2_1);
            sb.Append(Parm2_2);
            sb.Append(Parm2_3);
            sb.Append(CompressedLength);
            sb.Append(Parm4_2);
            sb.Append(Parm4_3);
            sb.Append(Parm6_1);
            sb.Append(Parm6_2);
            sb.Append(Parm6_3);
            sb.Append(Rec_Size);
            sb.Append(Num_Recs);
            sb.Append(Database);
            sb.Append(Record_Name);
            sb.Append(Message);
            sb.Append(modGlobal.GlobalSocketKeys.EndSentinel);

            Message = clearMessage;
            return sb.ToString();
        }

        public override string ToString()
        {
            Rec_Size = (110 + Message.Length + 4).ToString();
            StringBuilder sb = new StringBuilder();
            sb.Append(modGlobal.GlobalSocketKeys.StartSentinel);
            sb.Append(Task_App);
            sb.Append(filler1);
            sb.Append(Task_Module);
            sb.Append(filler2);
            sb.Append(Task_Task);
            sb.Append(Cmd);
            sb.Append(OPT);
            sb.Append(Status);
            sb.Append(Encrypt);
            sb.Append(CompressData);
            sb.Append(Parm2_1);
            sb.Append(Parm2_2);
            sb.Append(Parm2_3);
            sb.Append(CompressedLength);
            sb.Append(Parm4_2);
            sb.Append(Parm4_3);
            sb.Append(Parm6_1);
            sb.Append(Parm6_2);
            sb.Append(Parm6_3);
            sb.Append(Rec_Size);
            sb.Append(Num_Recs);
            sb.Append(Database);
            sb.Append(Record_Name);
            sb.Append(Message);
            sb.Append(modGlobal.GlobalSocketKeys.EndSentinel);

            return sb.ToString();
        }

        public byte[] GetBytes()
        {
            byte[] cd = null;
            try
            {
                cd = modGlobal.StringToByteArrayASCII(ToString());
            }
            catch (Exception)
            {
            }
            return cd;
        }

        public string Task_App
        {
            get { return modGlobal.GetFixedLengthString(hold_Task_App, 4, ' ', true); }
            set { hold_Task_App = modGlobal.GetFixedLengthString(value, 4, ' ', true); }
        }

        public string filler1
        {
            get { return modGlobal.GetFixedLengthString(hold_filler1, 1, ' ', true); }
            set { hold_filler1 = modGlobal.GetFixedLengthString(value, 1, ' ', true); }
        }

        public string Task_Module
        {
            get { return modGlobal.GetFixedLengthString(hold_Task_Module, 8, ' ', true); }
            set { hold_Task_Module = modGlobal.GetFixedLengthString(value, 8, ' ', true); }
        }

        public string filler2
        {
            get { return modGlobal.GetFixedLengthString(hold_filler2, 1, ' ', true); }
            set { hold_filler2 = modGlobal.GetFixedLengthString(value, 1, ' ', true); }
        }

        public string Task_Task
        {
            get { return modGlobal.GetFixedLengthString(hold_Task_Task, 16, ' ', true); }
            set { hold_Task_Task = modGlobal.GetFixedLengthString(value, 16, ' ', true); }
        }

        public string Cmd
        {
            get { return modGlobal.GetFixedLengthString(hold_Cmd, 2, '0', false); }
            set { hold_Cmd = modGlobal.GetFixedLengthString(value, 2, '0', false); }
        }

        public string OPT
        {
            get { return modGlobal.GetFixedLengthString(hold_Option, 2, '0', false); }
            set { hold_Option = modGlobal.GetFixedLengthString(value, 2, '0', false); }
        }

        public string Status
        {
            get { return modGlobal.GetFixedLengthString(hold_Status, 2, '0', false); }
            set { hold_Status = modGlobal.GetFixedLengthString(value, 2, '0', false); }
        }

        public string Encrypt
        {
            get { return hold_Encrypt; }
            set
            {
                if (string.Equals(value, "y", StringComparison.OrdinalIgnoreCase))
                {
                    hold_Encrypt = value.ToUpper();
                }
                else
                {
                    hold_Encrypt = "N";
                }
            }
        }

        public string CompressData
        {
            get { return modGlobal.GetFixedLengthString(hold_CompressData, 1, ' ', true); }
            set { hold_CompressData = modGlobal.GetFixedLengthString(value, 1, ' ', true); }
        }

        public string Parm2_1
        {
            get { return modGlobal.GetFixedLengthString(hold_Parm2_1, 2, '0', false); }
            set { hold_Parm2_1 = modGlobal.GetFixedLengthString(value, 2, '0', false); }
        }

        public string Parm2_2
        {
            get { return modGlobal.GetFixedLengthString(hold_Parm2_2, 2, '0', false); }
            set { hold_Parm2_2 = modGlobal.GetFixedLengthString(value, 2, '0', false); }
        }

        public string Parm2_3
        {
            get { return modGlobal.GetFixedLengthString(hold_Parm2_3, 2, '0', false); }
            set { hold_Parm2_3 = modGlobal.GetFixedLengthString(value, 2, '0', false); }
        }

        public string CompressedLength
        {
            get { return modGlobal.GetFixedLengthString(hold_CompressedLength, 4, '0', false); }
            set { hold_CompressedLength = modGlobal.GetFixedLengthString(value, 4, '0', false); }
        }

        public string Parm4_2
        {
            get { return modGlobal.GetFixedLengthString(hold_Parm4_2, 4, '0', false); }
            set { hold_Parm4_2 = modGlobal.GetFixedLengthString(value, 4, '0', false); }
        }

        public string Parm4_3
        {
            get { return modGlobal.GetFixedLengthString(hold_Parm4_3, 4, '0', false); }
            set { hold_Parm4_3 = modGlobal.GetFixedLengthString(value, 4, '0', false); }
        }

        public string Parm6_1
        {
            get { return modGlobal.GetFixedLengthString(hold_Parm6_1, 6, '0', false); }
            set { hold_Parm6_1 = modGlobal.GetFixedLengthString(value, 6, '0', false); }
        }

        public string Parm6_2
        {
            get { return modGlobal.GetFixedLengthString(hold_Parm6_2, 6, '0', false); }
            set { hold_Parm6_2 = modGlobal.GetFixedLengthString(value, 6, '0', false); }
        }

        public string Parm6_3
        {
            get { return modGlobal.GetFixedLengthString(hold_Parm6_3, 6, '0', false); }
            set { hold_Parm6_3 = modGlobal.GetFixedLengthString(value, 6, '0', false); }
        }

        public string Rec_Size
        {
            get { return modGlobal.GetFixedLengthString(hold_Rec_Size, 4, '0', false); }
            set { hold_Rec_Size = modGlobal.GetFixedLengthString(value, 4, '0', false); }
        }

        public string Num_Recs
        {
            get { return modGlobal.GetFixedLengthString(hold_Num_Recs, 4, '0', false); }
            set { hold_Num_Recs = modGlobal.GetFixedLengthString(value, 4, '0', false); }
        }

        public string Database
        {
            get { return modGlobal.GetFixedLengthString(hold_Database, 8, ' ', true); }
            set { hold_Database = modGlobal.GetFixedLengthString(value, 8, ' ', true); }
        }

        public string Record_Name
        {
            get { return modGlobal.GetFixedLengthString(hold_Record_Name, 16, ' ', true); }
            set { hold_Record_Name = modGlobal.GetFixedLengthString(value, 16, ' ', true); }
        }

        public string Message
        {
            get { return hold_Message; }
            set { hold_Message = value; }
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

}
