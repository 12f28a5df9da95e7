// Stand-in for Aspose.Email.Mapi's MapiContact and its property sets: plain holders of a
// contact's names, e-mail addresses, telephone numbers and professional details.
namespace Aspose.Email.Mapi
{
	public class MapiContact : MapiMessageItemBase
	{
		public MapiContactNamePropertySet NameInfo { get; set; }
		public MapiContactElectronicAddressPropertySet ElectronicAddresses { get; set; }
		public MapiContactTelephonePropertySet Telephones { get; set; }
		public MapiContactProfessionalPropertySet ProfessionalInfo { get; set; }
		public MapiContactPhysicalAddressPropertySet PhysicalAddresses { get; set; }
	}

	public class MapiContactNamePropertySet
	{
		public string DisplayName { get; set; }
		public string GivenName { get; set; }
		public string MiddleName { get; set; }
		public string Surname { get; set; }
		public string Nickname { get; set; }
		public string Initials { get; set; }
		public string DisplayNamePrefix { get; set; }
		public string Generation { get; set; }
	}

	public class MapiContactElectronicAddress
	{
		public string AddressType { get; set; }
		public string EmailAddress { get; set; }
		public string OriginalDisplayName { get; set; }
		public string DisplayName { get; set; }
	}

	public class MapiContactElectronicAddressPropertySet
	{
		public MapiContactElectronicAddress Email1 { get; set; }
		public MapiContactElectronicAddress Email2 { get; set; }
		public MapiContactElectronicAddress Email3 { get; set; }
		public string DefaultEmailAddress { get; set; }
	}

	public class MapiContactTelephonePropertySet
	{
		public string BusinessTelephoneNumber { get; set; }
		public string Business2TelephoneNumber { get; set; }
		public string HomeTelephoneNumber { get; set; }
		public string Home2TelephoneNumber { get; set; }
		public string MobileTelephoneNumber { get; set; }
		public string PrimaryTelephoneNumber { get; set; }
	}

	public class MapiContactProfessionalPropertySet
	{
		public string CompanyName { get; set; }
		public string DepartmentName { get; set; }
		public string Title { get; set; }
		public string Profession { get; set; }
	}

	public class MapiContactPhysicalAddressPropertySet
	{
	}
}
