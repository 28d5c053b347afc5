using System;

namespace SmsServerClient
{
    public class SmsClass
    {
        public string Number;
        public string Body;
        public DateTime Time;
        public Guid MessageID;
        public SmsClass()
        {
            Number = "";
            Body = "";
            Time = DateTime.Now;
            MessageID = Guid.NewGuid();
        }
        public SmsClass(string[] Fields)
        {
            Number = Fields[1];
            Body = Fields[2];
            Time = new DateTime(Convert.ToInt64(Fields[3]));
            MessageID = new Guid(Fields[4]);
        }
        public int Sizeof()
        {
            int Count = 0;

            Count = Number.ToString().Length + 1;
            Count = Count + Body.Length + 1;
            Count = Count + Time.ToString().Length + 1;
            Count = Count + MessageID.ToString().Length + 1;

            return Count;
        }
        public override string ToString()
        {
            return ((int)MessageTypeEnum.SMS).ToString()
            + Convert.ToChar(Delim.Field)
            + Number.ToString()
            + Convert.ToChar(Delim.Field)
            + Body.ToString()
            + Convert.ToChar(Delim.Field)
            + Time.Ticks.ToString()
            + Convert.ToChar(Delim.Field)
            + MessageID.ToString();
        }

    }
    
}
