/*
 * Handles the category message: reads one string, keeps it for the Category property, and replies
 * "OK" when a writer is present, so Category is meaningful only after Handle has run.
 */
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command {
    public class CatCommand : Command {
        private string category;
        
        public CatCommand(short importMode) : base(importMode) {
        }

        //REQ:
        //  Category  str.
        //REP:
        //  OK  str.
        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress) {
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: Category\n");
            category = reader.ReadString();
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0}\n", category);

            if(writer != null) {
                Diag.Msg(Diag.MSG_CE_DEBUG, "SEND: OK\n");
                writer.Write("OK");
                writer.Flush();
            }
        }

        /// <summary>
        /// Null until Handle has read a category string from the stream.
        /// </summary>
        public string Category {
            get {
                return category;
            }
        }
    }
}
