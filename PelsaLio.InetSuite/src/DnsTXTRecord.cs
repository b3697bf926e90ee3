/*
 * Holds a record's text, written as one character string after the base fields and read back in
 * the same order.
 */
namespace PelsaLio.InetSuite
{
	public class DnsTXTRecord: DnsRecord
	{
		private string text;
		
		protected override void InternalBuild(byte[] destination, ref int index)
		{
			base.InternalBuild(destination, ref index);
			// The constructor leaves the text empty, so Text must be set before building, or
			// DnsError(2) is thrown after the base fields are written.
			if (StringUtils.IsEmpty(Text))
			{ 
				throw new DnsError(2);
			}
			WriteCharacterString(Text, destination, ref index);
		}
		
		protected override void InternalParse(byte[] source, ref int index)
		{
			base.InternalParse(source, ref index);
			Text = ReadCharacterString(source, ref index);
		}
		
		protected override void CreateRecord(ref DnsRecord clone)
		{
			if (clone == null) clone = new DnsTXTRecord();
			if (clone is DnsTXTRecord)
			{
				((DnsTXTRecord) clone).Text = Text;
			}
			base.CreateRecord(ref clone);
		}
		
		public DnsTXTRecord()
		{
			RecordType = DnsRecordType.DnsTXTRecord;
			text = string.Empty;
		}
		
		public string Text
		{
			get { return text; }
			set { text = value; }
		}
	}
}
