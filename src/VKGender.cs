// VK "sex" codes: 0 unknown, 1 female, 2 male.
public enum VKGender
{
	Unknown = 0,
	Female = 1,
	Male = 2
}
