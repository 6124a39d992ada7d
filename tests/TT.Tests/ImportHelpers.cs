using System;
using System.Drawing;
using System.IO;
using TT.Plugins.Import.Command;
using TT.Protocol;
using TT.Util;
using Xunit;

namespace TT.Tests
{
    /// <summary>What the peer sends: sentinel-framed commands in the protocol's format.</summary>
    internal class PeerStream
    {
        public readonly MemoryStream Data = new MemoryStream();
        public readonly DataWriter W;

        public PeerStream() { W = new DataWriter(Data); }

        public DataWriter Cmd(string name)
        {
            W.WriteSentinel();
            W.Write(name);
            return W;
        }

        public void Strings(params string[] values)
        {
            foreach (string v in values)
                W.Write(v);
        }

        /// <summary>A lattice as TTSeismicCube reads it: rows step east, columns north, Z in the peer's units.</summary>
        public void Lattice(double x, double y, int rows, int firstRow, int cols, int firstCol, float spacing, int numZ, short zDomain, float firstZ, float zStep)
        {
            W.Write(x); W.Write(y);
            W.Write(rows); W.Write(firstRow); W.Write(1); W.Write(spacing); W.Write(0f);
            W.Write(cols); W.Write(firstCol); W.Write(1); W.Write(spacing); W.Write((float)(Math.PI / 2));
            W.Write(numZ);
            if (numZ > 0)
            {
                W.Write(zDomain); W.Write(firstZ); W.Write(zStep);
            }
        }
    }

    /// <summary>
    /// Runs handlers over a peer stream as Importer.Import does: the sentinel, the command name,
    /// then the handler; with a writer the replies are kept to be read back.
    /// </summary>
    internal class ImportSession : IDisposable
    {
        private readonly DataReader reader;
        private readonly MemoryStream replies;
        public readonly DataWriter Writer;
        public readonly UCProgress Progress = new UCProgress("Importing...");

        public ImportSession(PeerStream peer, bool withWriter)
        {
            peer.Data.Position = 0;
            reader = new DataReader(peer.Data);
            reader.Progress = Progress;
            if (withWriter)
            {
                replies = new MemoryStream();
                Writer = new DataWriter(replies);
                Writer.Progress = Progress;
            }
        }

        public T Run<T>(string name, T command) where T : Command
        {
            reader.SkipSentinel();
            Assert.Equal(name, reader.ReadString());
            command.Handle(reader, Writer, Progress);
            return command;
        }

        public DataReader Replies()
        {
            replies.Position = 0;
            return new DataReader(replies);
        }

        /// <summary>Every reply, read as the acknowledgement strings they are.</summary>
        public string[] Acks()
        {
            DataReader r = Replies();
            System.Collections.Generic.List<string> acks = new System.Collections.Generic.List<string>();
            while (replies.Position < replies.Length)
                acks.Add(r.ReadString());
            return acks.ToArray();
        }

        public void Dispose()
        {
            Progress.Dispose();
        }
    }
}
