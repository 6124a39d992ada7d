/*
 * Groups the export and import commands under one entry that is offered only while a primary
 * project is open. Execute does nothing, and GetCommands lists the child commands in the order
 * export, then import.
 */
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Commands;
using Slb.Ocean.Petrel.Contexts;
using System.Collections.Generic;

namespace TT.Plugins
{
    public class TTCommand : GroupCommandHandler
    {
        public static string ID = "TT.Plugins.TTCommand";
        public override bool CanExecute(Context context)
        {
            return PetrelProject.IsPrimaryProjectOpen;
        }

        public override void Execute(Context context)
        {
            
        }

        public override IEnumerable<CommandItem> GetCommands(Context context)
        {
            yield return new CommandItem(Export.ExportCommand.ID);
            yield return new CommandItem(Import.ImportCommand.ID);
        }
    }
}
