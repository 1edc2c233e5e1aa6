/*
 * Names five comparison operators, from less-than through greater-than-or-equal, as enum values.
 */
namespace Sage.DALRONO.InProductMessaging.Client.Filters
{
	public enum EnumOperators
	{
		LESSTHAN,
		LESSTHANOREQUAL,
		EQUALS,
		GREATERTHAN,
		GREATERTHANOREQUAL
	}
}
