/*
 * Predicate over an IIdentifiable that returns whether the object is accepted.
 */
using Slb.Ocean.Core;

namespace TT.Util
{
	public delegate bool EdObjectVerify(IIdentifiable obj);
}
