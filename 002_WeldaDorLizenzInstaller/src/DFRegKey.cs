/*
 * Keeps an in-memory copy of the values of one registry key and writes back only the values marked
 * for change. DFRegKey pairs a root key with a subkey path. ReadRegistryEntries loads the current
 * values as unflagged DFRegEntry objects, and the Add, Delete and CreateMissing methods replace
 * those entries with flagged ones. WriteRegistryEntries then opens or creates the key and acts on
 * each entry's flags. The value methods touch the registry only in Read and Write, while the
 * subkey helpers work on the live registry at once.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace WeldaDor.Lizenz.Installer
{
    /// <summary>
    /// WriteRegistryEntries checks the flags in this order: delete first, then
    /// write-only-if-absent, then write. An entry with none of them set is only logged.
    /// </summary>
    public class DFRegEntry
    {
        object regValue;
        RegistryValueKind regValueKind;
        bool regDeleteEntry;
        bool regModified;
        bool regMissing;

        public object RegValue
        {
            get { return regValue; }
            set { regValue = value; }
        }

        public RegistryValueKind RegValueKind
        {
            get { return regValueKind; }
            set { regValueKind = value; }
        }

        public bool RegDeleteEntry
        {
            get { return regDeleteEntry; }
            set { regDeleteEntry = value; }
        }

        public bool RegModified
        {
            get { return regModified; }
            set { regModified = value; }
        }

        public bool RegMissing
        {
            get { return regMissing; }
            set { regMissing = value; }
        }

        /// <summary>
        /// All flags stay false here. ReadRegistryEntries uses this constructor, so a re-read value
        /// is not written back unless a later call replaces its entry.
        /// </summary>
        public DFRegEntry(object regValue, RegistryValueKind regValueKind)
        {
            this.regValue = regValue;
            this.regValueKind = regValueKind;
        }

        public DFRegEntry(object regValue, RegistryValueKind regValueKind, bool regDeleteEntry, bool regModified) :
            this(regValue, regValueKind)
        {
            this.regDeleteEntry = regDeleteEntry;
            this.regModified = regModified;
        }

        public DFRegEntry(object regValue, RegistryValueKind regValueKind, bool regDeleteEntry, bool regModified, bool regMissing) :
            this(regValue, regValueKind, regDeleteEntry, regModified)
        {
            this.regMissing = regMissing;
        }
    }


    public class DFRegKey
    {
        /// <summary>
        /// Read and Write share this handle. Each call reassigns it from rootKey and closes the
        /// opened subkey before returning, so it only means something during one of those calls.
        /// </summary>
        Microsoft.Win32.RegistryKey regKey;
        Microsoft.Win32.RegistryKey rootKey;
        string subKey;

        public string SubKey {
            get { return subKey; }
        }


        /// <summary>
        /// ReadRegistryEntries fills this snapshot with separate DFRegEntry objects, so flags set
        /// on entries in registryEntries leave it unchanged.
        /// </summary>
        Dictionary<string, DFRegEntry> registryEntriesOld = new Dictionary<string, DFRegEntry>();
        /// <summary>
        /// Pending state, keyed by value name. Entries are assigned through the indexer, so the
        /// last Add, Delete or CreateMissing call for a name replaces any earlier or read entry.
        /// </summary>
        Dictionary<string, DFRegEntry> registryEntries = new Dictionary<string, DFRegEntry>();


        public DFRegKey(Microsoft.Win32.RegistryKey rootKey, string subKey)
        {
            this.rootKey = rootKey;
            this.subKey = subKey;
        }

        #region Functions for Writing Registry Entries
        /// <summary>
        /// Flags the value as modified, so Write sets it whether or not it already exists in the
        /// registry.
        /// </summary>
        public void AddChangeRegistryEntry(string valueName, object value, RegistryValueKind valueKind)
        {
            registryEntries[valueName] = new DFRegEntry(value, valueKind, false, true);
        }

        /// <summary>
        /// Stores the text of value.ToString() with the String kind, so passing 20 here stores "20"
        /// as a string, not a DWord. A null value throws at the ToString call.
        /// </summary>
        public void AddChangeRegistryEntry(string valueName, object value)
        {
            AddChangeRegistryEntry(valueName, value.ToString(), RegistryValueKind.String);
        }

        /// <summary>
        /// Only names already in the dictionary, from a read or an earlier add, are marked. An
        /// unknown name is ignored, so a value that exists only in the registry needs
        /// ReadRegistryEntries first.
        /// </summary>
        public void DeleteRegistryEntry(string valueName)
        {
            if (registryEntries.ContainsKey(valueName))
            {
                registryEntries[valueName] = new DFRegEntry(String.Empty, RegistryValueKind.String, true, true);
            }
        }

        /// <summary>
        /// Sets neither the modified nor the delete flag. At write time the live key is checked and
        /// the value is set only if absent, so an existing value is kept even if its kind differs.
        /// </summary>
        public void CreateMissing(string valueName, object value, RegistryValueKind valueKind)
        {
            registryEntries[valueName] = new DFRegEntry(value, valueKind, false, false, true);
        }

        public void CreateMissing(string valueName, object value)
        {
            CreateMissing(valueName, value.ToString(), RegistryValueKind.String);
        }
        #endregion Functions for Writing Registry Entries

        /// <summary>
        /// Write the new or modified registry entry - return the count of written entries
        /// </summary>
        public int WriteRegistryEntries(DFSetup setup)
        {
            regKey = rootKey;
            setup.LogFile.Write("Root-Key: " + regKey.Name + " / Subkey: " + subKey);
            // CreateSubKey opens the key for writing and creates any missing levels of the path.
            regKey = regKey.CreateSubKey(subKey);
            setup.LogFile.Write("Write Registry Key: " + regKey.Name);

            // Counts only values actually set. For example, one deletion, one CreateMissing whose
            // value already exists and two modified entries give 2.
            int entries = 0;
            foreach (string key in registryEntries.Keys)
            {
                if (registryEntries[key].RegDeleteEntry)
                {
                    // A value that is already absent is no error.
                    regKey.DeleteValue(key, false);
                    setup.LogFile.Write("Delete Registry Entry: " + key);
                }
                else
                {
                    if (registryEntries[key].RegMissing)
                    {
                        // The null default tells an absent value apart from any stored one,
                        // including an empty string.
                        object v = regKey.GetValue(key, null);
                        if (v == null)
                        {
                            regKey.SetValue(key, registryEntries[key].RegValue, registryEntries[key].RegValueKind);
                            setup.LogFile.Write(String.Format("Write Registry Entry: {0}={1} ({2})", key, registryEntries[key].RegValue, registryEntries[key].RegValueKind.ToString()));
                            entries++;
                        }
                        else
                        {
                            setup.LogFile.Write(String.Format("Registry Entry is already there: {0}={1}", key, v));
                        }
                    }
                    else
                    {
                        if (registryEntries[key].RegModified)
                        {
                            regKey.SetValue(key, registryEntries[key].RegValue, registryEntries[key].RegValueKind);
                            setup.LogFile.Write(String.Format("Write Registry Entry: {0}={1} ({2})", key, registryEntries[key].RegValue, registryEntries[key].RegValueKind.ToString()));
                            entries++;
                        }
                        else
                        {
                            setup.LogFile.Write(String.Format("Unprocessed Registry Entry: {0}={1} ({2})", key, registryEntries[key].RegValue, registryEntries[key].RegValueKind.ToString()));
                        }
                    }
                }
            }
            // Closes only the subkey handle; rootKey stays open for later calls.
            regKey.Close();
            return entries;
        }


        /// <summary>
        /// Returns 0 and changes nothing when the key is absent. Otherwise it loads every value
        /// name, overwrites any queued entries with the same names, and returns the count. It must
        /// therefore run before changes are queued.
        /// </summary>
        public int ReadRegistryEntries()
        {
            regKey = rootKey;
            regKey = regKey.OpenSubKey(subKey);
            if (regKey == null)
            {
                return 0;
            }

            int entries = 0;
            foreach (String valueName in regKey.GetValueNames())
            {
                Object value = regKey.GetValue(valueName);
                RegistryValueKind valueKind = regKey.GetValueKind(valueName);

                registryEntriesOld[valueName] = new DFRegEntry(value, valueKind);
                registryEntries[valueName] = new DFRegEntry(value, valueKind);
                entries++;
            }

            regKey.Close();
            return entries;
        }


        /// <summary>
        /// Answers from the dictionary, not the registry. A queued value is returned before it is
        /// written, and a name marked for deletion returns an empty string rather than null.
        /// </summary>
        public object GetValue(string ValueName)
        {
            DFRegEntry regEntry;
            if (registryEntries.TryGetValue(ValueName, out regEntry))
            {
                return regEntry.RegValue;
            }

            return null;
        }


        private bool RemoveEntry(string ValueName)
        {
            return registryEntries.Remove(ValueName);
        }


        /// <summary>
        /// Moves the entry to newName, flagged as modified, and then marks oldName for deletion.
        /// DeleteRegistryEntry stores a new object, so the moved entry keeps its value. An unknown
        /// oldName changes nothing, and equal names end as a deletion.
        /// </summary>
        public void ChangeValueName(string oldName, string newName)
        {
            DFRegEntry regEntry;
            if (registryEntries.TryGetValue(oldName, out regEntry))
            {
                regEntry.RegModified = true;
                registryEntries[newName] = regEntry;
                DeleteRegistryEntry(oldName);
            }
        }


        public String[] GetSubKeys()
        {
            // The handle is closed again; a missing key has no subkeys.
            using RegistryKey key = rootKey.OpenSubKey(SubKey, true);
            return key == null ? new String[0] : key.GetSubKeyNames();
        }


        /// <summary>
        /// Does the registry key already exist?
        /// </summary>
        public bool Exists()
        {
            return DFRegistry.SubKeyExists(rootKey, SubKey);
        }


        /// <summary>
        /// A missing child is not an error with this overload.
        /// </summary>
        public void DeleteSubKey(String subkey)
        {
            DeleteSubKey(subkey, false);
        }


        public void DeleteSubKey(string subkey, bool throwOnMissingSubKey)
        {
            // Nothing happens when this object's own key is absent; subkey names a child of that
            // key.
            if (Exists())
            {
                RegistryKey parentKey = rootKey.OpenSubKey(SubKey, true);
                try
                {
                    // RegistryKey.DeleteSubKey fails on a key that still has children, so the tree
                    // below subkey is emptied first.
                    DeleteAllSubKeys(parentKey, subkey);
                    parentKey.DeleteSubKey(subkey, throwOnMissingSubKey);
                }
                finally
                {
                    parentKey.Close();
                }
            }
        }


        /// <summary>
        /// Recursive Delete all SubKeys
        /// </summary>
        private void DeleteAllSubKeys(RegistryKey kThis, string sSubkey)
        {
            // Opened writable so its children can be deleted. A missing child gives null and
            // nothing is done.
            RegistryKey kSub = kThis.OpenSubKey(sSubkey, true);
            if (kSub != null)
            {
                try
                {
                    foreach (string subSubkey in kSub.GetSubKeyNames())
                    {
                        // Depth-first: each grandchild is emptied before its parent deletes it.
                        DeleteAllSubKeys(kSub, subSubkey);
                        kSub.DeleteSubKey(subSubkey);
                    }
                }
                finally
                {
                    kSub.Close();
                }
            }
        }
    }
}
