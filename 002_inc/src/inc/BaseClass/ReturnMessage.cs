namespace inc.BaseClass {
    /// <summary>
    /// The outcome of one operation: whether it succeeded, a message, a code and its data.
    /// </summary>
    public class ReturnMessage {
        public bool Succeed;
        public string Message = "";
        public int Code;
        public object Data;

        public ReturnMessage() { }
        public ReturnMessage(bool Succeed) { this.Succeed = Succeed; }
        public ReturnMessage(bool Succeed, string Message) : this(Succeed) { this.Message = Message; }
        public ReturnMessage(bool Succeed, string Message, int Code) : this(Succeed, Message) { this.Code = Code; }
        public ReturnMessage(bool Succeed, string Message, int Code, object Data) : this(Succeed, Message, Code) { this.Data = Data; }
    }
}
