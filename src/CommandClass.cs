using System;

namespace SmsServerClient
{
    class CommandClass
    {
        public CommandTypeEnum Type;
        public string Name;
        public string Value;
        public CommandClass()
        {
            Name = "";
            Value = "";
            Type = CommandTypeEnum.SetValue;
        }
        public CommandClass(string[] Fields)
        {
            Name = Fields[1];
            Value = Fields[2];
            Type =(CommandTypeEnum) Convert.ToInt16(Fields[3]);
        }
        public override string ToString()
        {
            return ((int)MessageTypeEnum.Command).ToString()
            + Convert.ToChar(Delim.Field)
            + Name.ToString()
            + Convert.ToChar(Delim.Field)
            + Value.ToString()
            + Convert.ToChar(Delim.Field)
            + ((int)Type).ToString();
        }

    }
    
}
