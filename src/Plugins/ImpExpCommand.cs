using System.Windows.Forms;
using Slb.Ocean.Petrel.Commands;

namespace TT.Plugins
{
	/// <summary>
	/// The base of the import and export commands. The two windows are kept here, shared by both
	/// commands, so that opening one can close the other.
	/// </summary>
	public abstract class ImpExpCommand : SimpleCommandHandler
	{
		protected static Form impForm;
		protected static Form expForm;
	}
}
