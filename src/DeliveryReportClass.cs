using System;

namespace SmsServerClient
{
    class DeliveryReportClass
    {
        public Guid MessageID;
        public DeliveryStatusEnum Status;

        public DeliveryReportClass()
        {
            Status = DeliveryStatusEnum.Sent;
            MessageID = Guid.NewGuid();
        }
        public DeliveryReportClass(string[] Fields)
        {
            Status = (DeliveryStatusEnum)Convert.ToInt16(Fields[1]);
            MessageID = new Guid(Fields[2]);
        }
        
        public override string ToString()
        {
            return ((int)MessageTypeEnum.DeliveryReport).ToString()
            + Convert.ToChar(Delim.Field)
            + ((int)Status).ToString()
            + Convert.ToChar(Delim.Field)
            + MessageID.ToString();
        }

    }
    
}
