/*
 * Keeps a table from generated string keys to lists of object entries, each entry being an
 * object's full type name, a colon and its droid text, and stores it in the current Petrel
 * project. One lazily created instance is shared through Instance. Load replaces the table from a
 * named project stream through BinaryFormatter, with a binder limiting the types it may read, and
 * Save writes the whole table back. GetGuid finds or creates the key for an object, and AddDroid
 * and SetDroid attach an object to a given key after detaching it from every other key. The
 * GetDroids and GetDomainObjects overloads go from a key and a type back to droids or resolved
 * objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Slb.Ocean.Core;
using Slb.Ocean.Petrel;

namespace TT.Util
{
	/// <summary>
	/// Maps strings to collections of droids for the current project
	/// </summary>
	public class DroidMapper
	{
		/// <summary>
		/// Values hold entries such as "A.B.Item:d"; lookups by type match on the text before the
		/// colon.
		/// </summary>
		private Dictionary<string,List<string>> map = new Dictionary<string,List<string>>();
		private System.Random random = new System.Random();
		private const string FILENAME = "Teltanix.Link.DroidMappings.2";
		private static DroidMapper instance;

		public static DroidMapper Instance 
		{
			// Created on first access with an empty table, so stored mappings appear only after
			// Load has run.
			get { if (instance == null) instance = new DroidMapper(); return instance; }
		}

		public int MappingCount 
		{ 
			get { return map.Count; } 
		}
		
		//------------------------------------------------------------------------------------------
		// Persistence
		//------------------------------------------------------------------------------------------
		public void Load()
		{
			// Reset first so that a missing stream or a failed read leaves an empty table rather
			// than mappings from a previously loaded project.
			map = new Dictionary<string,List<string>>();
			try {
				Stream str = PetrelProject.GetProjectInfo(DataManager.DataSourceManager).OpenStream(FILENAME, FileAccess.Read);
				if (str != null) {
					BinaryFormatter bf = new BinaryFormatter();
					// Every type named in the stream goes through MappingBinder, so a stream
					// naming any other type fails to load.
					bf.Binder = new MappingBinder();
					map = (Dictionary<string,List<string>>)bf.Deserialize(str);
					str.Close();
				}
			}
			catch (Exception e) {
				// Errors are logged and not rethrown; the caller carries on with the empty table.
				PetrelLogger.InfoOutputWindow("T7 Plugin failed to read mappings file");
				PetrelLogger.InfoOutputWindow(e.Message + e.StackTrace.ToString());
			}
		}

		public void Save()
		{
			try {
				Stream str = PetrelProject.GetProjectInfo(DataManager.DataSourceManager).OpenStream(FILENAME, FileAccess.Write);
				if (str != null) {
					BinaryFormatter bf = new BinaryFormatter();
					bf.Serialize(str, map);
					str.Close();
				}
			}

			catch (Exception e) {
				PetrelLogger.InfoOutputWindow("T7 Plugin failed to write mappings file ");
				PetrelLogger.InfoOutputWindow(e.Message + e.StackTrace.ToString());
			}
		}

		/// <summary>
		/// Only lets the mapping table's own collection and string types through
		/// when reading the mappings file
		/// </summary>
		private sealed class MappingBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type type = Type.GetType(typeName + ", " + assemblyName);
				if (type == null || !IsAllowed(type))
					throw new SerializationException("Unexpected type in mappings file: " + typeName);
				return type;
			}

			/// <summary>
			/// Accepts string, arrays of accepted element types, and System.Collections.Generic
			/// types from the assembly defining string whose generic arguments are all accepted;
			/// Dictionary&lt;string,List&lt;string&gt;&gt; passes because both string and
			/// List&lt;string&gt; pass.
			/// </summary>
			private static bool IsAllowed(Type type)
			{
				if (type.IsArray)
					return IsAllowed(type.GetElementType());
				if (type == typeof(string))
					return true;
				if (type.Namespace != "System.Collections.Generic" || type.Assembly != typeof(string).Assembly)
					return false;
				foreach (Type arg in type.GetGenericArguments()) {
					if (!IsAllowed(arg))
						return false;
				}
				return true;
			}
		}

		//------------------------------------------------------------------------------------------
		// Manipulation
		//------------------------------------------------------------------------------------------
		public string GetGuid(IIdentifiable obj, bool create)
		{
			// The same entry format is built in EnsureRefIntegrity, AddDroid and SetDroid and
			// taken apart in GetDroids.
			string droid = obj.GetType().FullName + ":" + obj.Droid.ToString();
			string guid = null;

			// Linear scan; the first key met whose list holds the entry is returned.
			foreach (string key in map.Keys) {
				List<string> objs = map[key];
				if (objs.Contains(droid)) {
					guid = key;
					break;
				}
			}

			// With create false an unmapped object yields null. If NewGuid repeats an existing
			// key, Dictionary.Add throws ArgumentException.
			if (guid == null && create) {
				guid = NewGuid();
				List<string> lst = new List<string>();
				lst.Add(droid);
				Diag.Msg(1, "DroidMapper: added droid {0} for guid {1} (total={2})\n", droid, guid, lst.Count);
				map.Add(guid, lst);
			}

			Diag.Msg(1, "DroidMapper returning guid {0} for value {1}\n", guid, droid);
			return guid;
		}

		private string NewGuid()
		{
			// A tick is 100 ns, so Ticks/10 counts microseconds; j is the microseconds from that
			// epoch to the local time now.
			long sinceEpoch = new System.DateTime(1970,1,1).Ticks/10;
			long j = System.DateTime.Now.Ticks/10 - sinceEpoch;
			int i1 = random.Next();
			int i2 = random.Next();
			// Three lowercase hex numbers joined by hyphens; j = 1000000, i1 = 255, i2 = 16 gives
			// "f4240-ff-10".
			return String.Format("{0:x}-{1:x}-{2:x}", j, i1, i2);
		}

		/// <summary>
		/// A droid cannot be present for multiple guids.  We do a sanity check here
		/// because of how we're associating droids with guids.  Normally you would
		/// have a list of guids which are related and associated with a particular
		/// droid.  But we're doing the other way around right now, and need to make
		/// sure we detect that type of situation.
		/// </summary>
		private void EnsureRefIntegrity(string guid, IIdentifiable obj)
		{
			string droid = obj.GetType().FullName + ":" + obj.Droid.ToString();
			// Removes the entry under every key but guid; the loop repeats because List.Remove
			// drops only the first occurrence. Editing list contents while enumerating Keys is
			// allowed, since the dictionary itself does not change.
			foreach (string key in map.Keys) {
				if (key == guid)
					continue;
				List<string> objs = map[key];
				while (objs.Contains(droid)) {
					Diag.Msg(1, "DroidMapper: droid {0} already mapped to guid {1}.  Removing mapping\n", droid, key);
					objs.Remove(droid);
				}
			}
		}

		/// <summary>
		/// Appends, so one key can gather several objects; adding the same object twice to one key
		/// stores it twice, because the integrity check skips that key.
		/// </summary>
		public void AddDroid(string guid, IIdentifiable obj)
		{
			EnsureRefIntegrity(guid, obj);
			string droid = obj.GetType().FullName + ":" + obj.Droid.ToString();
			List<string> lst  = map.ContainsKey(guid) ? map[guid] : new List<string>();
			lst.Add(droid);
			if (map.ContainsKey(guid)) map[guid] = lst;
			else map.Add(guid, lst);
		}

		/// <summary>
		/// Replaces the key's whole list with this single entry.
		/// </summary>
		public void SetDroid(string guid, IIdentifiable obj)
		{
			EnsureRefIntegrity(guid, obj);
			string droid = obj.GetType().FullName + ":" + obj.Droid.ToString();
			List<string> lst = new List<string>();
			lst.Add(droid);
			Diag.Msg(1, "DroidMapper: added droid {0} for guid {1} (total={2})\n", droid, guid, lst.Count);
			if (map.ContainsKey(guid)) map[guid] = lst;
			else map.Add(guid, lst);
		}

		public string GetFirstDroid(string guid, Type type)
		{
			return GetFirstDroid(guid, type, DataManager.DataSourceManager);
		}

		public string GetFirstDroid(string guid, Type type, IDroidResolver source)
		{
			List<string> droids = GetDroids(guid, type, source);
			// First match in stored order, or null when none matches.
			return (droids.Count > 0) ? droids[0] : null;
		}

		public List<string> GetDroids(string guid, Type type)
		{
			return GetDroids(guid, type, DataManager.DataSourceManager);
		}

		/// <summary>
		/// Keeps entries starting with type.FullName, strips the name and colon, and returns the
		/// remainder only when the resolver can resolve it; an unknown key gives an empty list.
		/// </summary>
		public List<string> GetDroids(string guid, Type type, IDroidResolver resolver)
		{
			List<string> lst = new List<string>();
			if (map.ContainsKey(guid)) 
			{
				List<string> droids = map[guid];
				foreach (string droid in droids) 
				{
					if (droid.StartsWith(type.FullName)) 
					{
						string d = droid.Substring(type.FullName.Length + 1);
						if (resolver.CanResolve(new Droid(d)))
							lst.Add(d);
					}
				}
			}
			return lst;
		}


		public object GetFirstDomainObject(string guid, Type type, IDroidResolver source)
		{
			List<object> lst = GetDomainObjects(guid, type, source);
			return (lst.Count > 0) ? lst[0] : null;
		}

		public object GetFirstDomainObject(string guid, Type type)
		{
			return GetFirstDomainObject(guid, type, DataManager.DataSourceManager);
		}

		public List<object> GetDomainObjects(string guid, Type type)
		{
			return GetDomainObjects(guid, type, DataManager.DataSourceManager);
		}

		/// <summary>
		/// Any exception stops the scan, and the objects collected before it are still returned.
		/// </summary>
		public List<object> GetDomainObjects(string guid, Type type, IDroidResolver source)
		{
			List<object> lst = new List<object>();
			try {
				if (map.ContainsKey(guid)) 
				{
					List<string> droids = map[guid];
					foreach (string droid in droids) 
					{
						if (droid.StartsWith(type.FullName)) 
						{
							Droid d = new Droid(droid.Substring(type.FullName.Length + 1));
							if (source.CanResolve(d))
								lst.Add(source.Resolve(d));
						}
					}
				}
			} catch (Exception e) {
				Diag.Msg(1, "Failed to instantiate droid for guid {0}\n", guid);
				Diag.Msg(1, e.StackTrace + "\n");
			}
			if (lst.Count == 1)
				Diag.Msg(1, "DroidMapper returning object {0} for guid {1} and type {2}\n", lst[0], guid, type);
			else
				Diag.Msg(1, "DroidMapper returning {0} objects for guid {1} and type {2}\n", lst.Count, guid, type);
			return lst;
		}

	}
}
