using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using inc.BaseClass;

namespace iiPipeServer
{
    /// <summary>
    /// Joins a pipe client to IIPlus. A request is one UTF-8 line, a CLSHashtable in text form whose
    /// "type" names the call and whose other keys are the call's arguments; the answer is one line,
    /// a CLSHashtable in text form.
    /// </summary>
    public class NativeNamedPipeServer
    {
        private readonly string name;
        private readonly int bufferSize;
        /// <summary>
        /// What the running call gave to Succeed, or the failure made from what it gave to Error.
        /// </summary>
        private CLSHashtable reply;

        /// <summary>
        /// pipename is a path such as \\.\pipe\iiPipe; the pipe served is the part after \pipe\.
        /// </summary>
        public NativeNamedPipeServer(string pipename, int bufferSize)
        {
            int i = pipename.IndexOf(@"\pipe\");
            this.name = i < 0 ? pipename : pipename.Substring(i + @"\pipe\".Length);
            this.bufferSize = bufferSize;
        }

        /// <summary>
        /// Never returns: waits for a client, answers its requests until it closes, then waits for
        /// the next.
        /// </summary>
        public void Run()
        {
            UTF8Encoding utf8 = new UTF8Encoding(false);
            NamedPipeServerStream next = NewPipe();
            while (true)
            {
                using (NamedPipeServerStream pipe = next)
                {
                    pipe.WaitForConnection();
                    // The next instance is there before this one closes, so a client that connects
                    // in between waits for it instead of finding the pipe gone.
                    next = NewPipe();
                    StreamReader reader = new StreamReader(pipe, utf8, false, bufferSize);
                    StreamWriter writer = new StreamWriter(pipe, utf8, bufferSize);
                    try
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            writer.WriteLine(Answer(line));
                            writer.Flush();
                        }
                    }
                    catch (IOException)
                    {
                        // The client left before its answer was written.
                    }
                }
            }
        }

        private NamedPipeServerStream NewPipe()
        {
            return new NamedPipeServerStream(name, PipeDirection.InOut, 2, PipeTransmissionMode.Byte, PipeOptions.None, bufferSize, bufferSize);
        }

        /// <summary>
        /// The answer to one request line; a failure table when it does not parse, names an unknown
        /// type, or its call throws.
        /// </summary>
        public string Answer(string line)
        {
            try
            {
                return Call(new CLSHashtable().ForceParse.initWithNSString(line)).ToNSString();
            }
            catch (Exception e)
            {
                return Failure(e.Message).ToNSString();
            }
        }

        private CLSHashtable Call(CLSHashtable req)
        {
            string type = req["type"].ValueString;
            reply = null;
            switch (type)
            {
                case "validate":
                    IIPlus iiplus = new IIPlus(req["dytid"].ValueInt, req["token"].ValueString);
                    iiplus.Succeed += new IIPlus.OnSucceed(iiplus_Succeed);
                    iiplus.Error += new IIPlus.OnError(iiplus_Error);
                    iiplus.Validate();
                    break;
                case "settoken":
                    IIPlus.Instance.SetToken(req["token"].ValueString);
                    break;
                case "getfriend":
                    IIPlus.Instance.GetFriend();
                    break;
                case "getfate":
                    IIPlus.Instance.GetFate();
                    break;
                case "getnewmailcount":
                    IIPlus.Instance.GetNewMailCount();
                    break;
                case "getletterman":
                    IIPlus.Instance.GetLetterMan(req["pagenum"].ValueInt);
                    break;
                case "search":
                    IIPlus.Instance.Search(req["prov"].ValueString, req["city"].ValueString, req["minage"].ValueInt, req["maxage"].ValueInt, req["pagenum"].ValueInt);
                    break;
                case "befriend":
                    IIPlus.Instance.BeFriend(req["dytid"].ValueInt);
                    break;
                case "beiifriend":
                    IIPlus.Instance.BeIIFriend(req["dytid"].ValueInt);
                    break;
                case "dealappii":
                    IIPlus.Instance.DealAppII(req["dytid"].ValueInt, req["agree"].ValueBool);
                    break;
                case "sendmail":
                    return IIPlus.Instance.SendMail(req["dytid"].ValueInt, req["content"].ValueString).CHT_RC;
                case "getuser":
                    CLSHashtable cls;
                    UserInfo user = IIPlus.Instance.GetUser(req["dytid"].ValueInt, out cls);
                    if (user == null) return cls;
                    return new CLSInterfaceReturn().initWithArgs(true, 0, "").CHT_RC
                        .Set("uid", user.uid).Set("dytid", user.dytid).Set("nick", user.nick).Set("photo", user.photo)
                        .Set("desc", user.desc).Set("sex", user.sex).Set("age", user.age);
                case "showmail":
                    IIPlus.Instance.ShowMail();
                    break;
                case "showsendmail":
                    IIPlus.Instance.ShowSendMail(req["dytid"].ValueInt);
                    break;
                case "openmail":
                    IIPlus.Instance.OpenMail(req["mailid"].ValueInt);
                    break;
                case "showtip":
                    IIPlus.Instance.ShowTip((IIPlus.IconType)req["icontype"].ValueInt, req["msg"].ValueString);
                    break;
                case "dispose":
                    IIPlus.Instance.Dispose();
                    break;
                default:
                    throw new Exception("unknown type: " + type);
            }
            return reply ?? new CLSInterfaceReturn().initWithArgs(true, 0, "").CHT_RC;
        }

        private static CLSHashtable Failure(string message)
        {
            return new CLSInterfaceReturn().initWithArgs(false, -1, message).CHT_RC;
        }

        private void iiplus_Succeed(CLSHashtable cls)
        {
            reply = cls;
        }

        private void iiplus_Error(Exception e)
        {
            reply = Failure(e.Message);
        }
    }
}
