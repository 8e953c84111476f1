/*
 * Reads a printer's SNMP walk result (a VariableList) into status, accounting, version,
 * pending-job and user-interface data objects, and runs the per-device polling loop that produces
 * those walks. Every reader looks up a MIB node by name through the shared static Manager, appends
 * an instance suffix to its OID, and pulls scalars, table columns or rows out of the list. The
 * Fill* methods call these readers in a fixed order, because later steps use earlier results.
 * DoSnmpWork<T> is a thread body: it walks the device, fills a T, publishes it, and then repeats
 * on update requests. When the device does not answer, it sends a wake-up packet to the device's
 * MAC address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

using Dart.Snmp;
using System.Threading;
using System.Windows;
using De.Lantavo.BroadcastSearch;

namespace talvolio
{
    public static partial class DrarezoPrinterInfo
    {
        /// <summary>
        /// Single Manager shared by all static members; its Mib is used for every node-name lookup
        /// and by each SnmpSocket created in DoSnmpWork.
        /// </summary>
        static Manager _snmpManager;

        /// <summary>
        /// Instance suffix for the first row of a table column (or the first device in
        /// hrDevice-indexed tables); scalars use ".0" instead.
        /// </summary>
        const string firstoffstring = ".1";

        /// <summary>
        /// Runs once, before any other member of the type is used, so the MIB import is complete
        /// before any GetByNodeName lookup in the readers.
        /// </summary>
        static DrarezoPrinterInfo()
        {
            // The value of the static components property at this moment is what the Manager
            // receives.
            _snmpManager = new Manager(components);
            Mib.Import(_snmpManager.Mib);
        }

        /// <summary>
        /// Turns a variable into display text: the pending-job submission time is formatted through
        /// a display hint, and every other value has its raw octets decoded as UTF-8.
        /// </summary>
        private static string VariableToString(Variable v)
        {


            if (v.Definition.Name == "dorrelorQueuePendingLastSubmitted")
            {
                // This is the SNMPv2 DateAndTime display hint: two octets of year, then one each
                // for month, day, hour, minute, second and deci-second, then a direction character
                // with hours and minutes from UTC, e.g. "2024-3-5,14:7:9.0,+1:0".
                v.Definition.DisplayHint = "2d-1d-1d,1d:1d:1d.1d,1a1d:1d";
                return v.FormatValue();
            }
            else
            {
                // Converting UTF-8 bytes to UTF-16 and decoding them as Unicode yields the same
                // text as decoding UTF-8 directly; invalid byte sequences become replacement
                // characters.
                byte[] bytes = v.Value.ToArray();
                byte[] convertedData = Encoding.Convert(Encoding.UTF8, Encoding.Unicode, bytes);
                return Encoding.Unicode.GetString(convertedData);
            }
        }

        /// <summary>
        /// Reads the scalar instance (OID + ".0"). When it is absent, sa keeps the caller's value,
        /// which is why the result is passed by ref rather than returned.
        /// </summary>
        private static void ReadStringFromSNMP(Enum nn, VariableList x, ref string sa)
        {
            MibNode node = _snmpManager.Mib.GetByNodeName(nn);
            Variable a;
            if (x.TryGetValue(node.Oid + ".0", out a))
                sa = VariableToString(a);
        }



        /// <summary>
        /// Same as ReadStringFromSNMP, but the caller chooses the instance suffix, e.g. ".1.3" for
        /// row 3 of a table indexed by device 1; an absent instance leaves sa unchanged.
        /// </summary>
        private static void ReadStringFromSNMPoffset(Enum nn, VariableList x, string offset, ref string sa)
        {
            MibNode node = _snmpManager.Mib.GetByNodeName(nn);
            Variable a;
            if (x.TryGetValue(node.Oid + offset, out a))
                sa = VariableToString(a);
        }

        /// <summary>
        /// Integer values are true when non-zero; any other value is compared as text, and only the
        /// exact strings "True" and "1" count as true, so "true" or "yes" give false.
        /// </summary>
        private static bool BoolFromVariable(Variable v)
        {
            SimpleType.Integer s = v.Value as SimpleType.Integer;
            if (s == null)
            {
                string rspS = VariableToString(v);
                switch (rspS)
                {
                    case "True":
                        return true;

                    case "1":
                        return true;

                    default:
                        return false;
                }
            }
            else
                return s.Value != 0;
        }

        /// <summary>
        /// Returns false when the scalar is absent, so a missing object and a false value look the
        /// same to callers.
        /// </summary>
        private static bool ReadBoolFromSNMP(Enum nn, VariableList x)
        {
            bool dval = false;
            MibNode node = _snmpManager.Mib.GetByNodeName(nn);
            Variable a;
            if (x.TryGetValue(node.Oid + ".0", out a))
                dval = BoolFromVariable(a);
            return dval;
        }
        /// <summary>
        /// Returns 0 when the scalar is absent. A present value that is not a SimpleType.Integer
        /// makes the as-cast null, and reading .Value then throws.
        /// </summary>
        private static int ReadIntFromSNMP(Enum nn, VariableList x)
        {
            MibNode node = _snmpManager.Mib.GetByNodeName(nn);
            Variable a;
            if (x.TryGetValue(node.Oid + ".0", out a))
                return (a.Value as SimpleType.Integer).Value;
            return 0;
        }

        /// <summary>
        /// Offset variant of ReadBoolFromSNMP; an absent instance gives false.
        /// </summary>
        private static bool ReadBoolFromSNMPoffset(Enum nn, VariableList x, string offset)
        {
            bool dval = false;
            MibNode node = _snmpManager.Mib.GetByNodeName(nn);
            Variable a;
            if (x.TryGetValue(node.Oid + offset, out a))
                dval = BoolFromVariable(a);
            return dval;
        }
        /// <summary>
        /// Offset variant of ReadIntFromSNMP with the same 0 default and the same throw on a
        /// non-Integer value.
        /// </summary>
        private static int ReadIntFromSNMPoffset(Enum nn, VariableList x, string offset)
        {
            MibNode node = _snmpManager.Mib.GetByNodeName(nn);
            Variable a;
            if (x.TryGetValue(node.Oid + offset, out a))
                return (a.Value as SimpleType.Integer).Value;
            return 0;
        }

        /// <summary>
        /// Returns null rather than an empty array when the scalar is absent; callers store the
        /// result directly.
        /// </summary>
        private static byte[] ReadByteArrayFromSNMP(Enum nn, VariableList x)
        {
            MibNode node = _snmpManager.Mib.GetByNodeName(nn);
            Variable a;
            if (x.TryGetValue(node.Oid + ".0", out a))
                return a.Value.ToArray();
            return null;
        }

        /// <summary>
        /// Offset variant of ReadByteArrayFromSNMP; it also returns null when the instance is
        /// absent.
        /// </summary>
        private static byte[] ReadByteArrayFromSNMPoffset(Enum nn, VariableList x, string offset)
        {
            MibNode node = _snmpManager.Mib.GetByNodeName(nn);
            Variable a;
            if (x.TryGetValue(node.Oid + offset, out a))
                return a.Value.ToArray();
            return null;
        }

        /// <summary>
        /// Builds table[index].entryList by walking four parallel columns (value, client token,
        /// client salt, server salt) row by row in lock-step. table must already hold an element at
        /// index, and that element is left unchanged if any of the four first instances is missing.
        /// </summary>
        private static void ReadEntryListFromSNMP(VariableList x, ref drarezoAccountingEntry[] table, int index)
        {
            Mib.NodeName[] entryElementEntryNames = new Mib.NodeName[] {
                Mib.NodeName.dorrelorAccountingQueryEntriesValues,
                Mib.NodeName.kitAccountingQueryEntriesSAltForClientAuthToken,
		        Mib.NodeName.kitAccountingQueryEntriesSAltForClientAuthSalt,
		        Mib.NodeName.kitAccountingQueryEntriesSAltForServerAuthSalt
                 };
            Mib.NodeName[] prefixEntryNames = new Mib.NodeName[] {
                Mib.NodeName.dorrelorAccountingPrefixEntriesValues,
                Mib.NodeName.kitAccountingPrefixEntriesSAltForClientAuthToken,
		        Mib.NodeName.kitAccountingPrefixEntriesSAltForClientAuthSalt,
		        Mib.NodeName.kitAccountingPrefixEntriesSAltForServerAuthSalt
            };

            Mib.NodeName[][] eientrynames = new Mib.NodeName[][] { entryElementEntryNames, prefixEntryNames };
            // Index 0 selects the first name group (the Query columns); every other index selects
            // the second group (the Prefix columns).
            int a = index == 0 ? 0 : 1;
            List<drarezoAccountingEntryElement> entryList = new List<drarezoAccountingEntryElement>();
            // For index 0 the row suffix is "" and rows are read from column.1 onward; for index 2
            // it is ".2", so reading starts at column.2.1.
            string offString = index != 0 ? string.Format(".{0}", index) : "";
            string off = offString + firstoffstring;
            MibNode l, l_c, l_e, l_s;

            l = _snmpManager.Mib.GetByNodeName(eientrynames[a][0]);
            l_c = _snmpManager.Mib.GetByNodeName(eientrynames[a][1]);
            l_e = _snmpManager.Mib.GetByNodeName(eientrynames[a][2]);
            l_s = _snmpManager.Mib.GetByNodeName(eientrynames[a][3]);


            // All four columns must have the first row; otherwise the method returns before
            // building anything.
            if (!x.ContainsKey(l.Oid + off))
                return;
            if (!x.ContainsKey(l_c.Oid + off))
                return;
            if (!x.ContainsKey(l_e.Oid + off))
                return;
            if (!x.ContainsKey(l_s.Oid + off))
                return;
            Variable vl, vl_c, vl_e, vl_s;

            vl = x[l.Oid + off];
            vl_c = x[l_c.Oid + off];
            vl_e = x[l_e.Oid + off];
            vl_s = x[l_s.Oid + off];

            vl.Id.Remove(vl.Id.LastIndexOf('.'));
            // Each pass stores one row and then steps every column to its next variable. The walk
            // continues only while all four next ids, with their last arc removed, still equal
            // their column OID plus offString. For example, with index 2 and column C, C.2.2 gives
            // C.2 and the loop continues, while C.3.1 gives C.3 and the loop stops.
            do
            {
                drarezoAccountingEntryElement ss = new drarezoAccountingEntryElement();
                ss.value = VariableToString(vl);
                ss.clientAuthToken = vl_c.Value.ToArray();
                ss.clientAuthSalt = vl_e.Value.ToArray();
                ss.serverAuthSalt = vl_s.Value.ToArray();
                entryList.Add(ss);
                vl = x.GetNext(vl.Id);
                vl_c = x.GetNext(vl_c.Id);
                vl_e = x.GetNext(vl_e.Id);
                vl_s = x.GetNext(vl_s.Id);

            } while (l.Oid + offString == vl.Id.Remove(vl.Id.LastIndexOf('.'))
            && l_c.Oid + offString == vl_c.Id.Remove(vl_c.Id.LastIndexOf('.'))
            && l_e.Oid + offString == vl_e.Id.Remove(vl_e.Id.LastIndexOf('.'))
            && l_s.Oid + offString == vl_s.Id.Remove(vl_s.Id.LastIndexOf('.')));

            // The list is copied into a fresh array, so the row count equals the number of loop
            // passes, which is at least one.
            table[index].entryList = new drarezoAccountingEntryElement[entryList.Count];
            entryList.CopyTo(table[index].entryList);
        }

        /// <summary>
        /// Reads one table column starting at row .1, following GetNext while each variable's
        /// definition is still the same column. If row .1 is absent, sa keeps the caller's value.
        /// </summary>
        private static void ReadStringListFromSNMP(Enum nn, VariableList x, ref string[] sa)
        {
            MibNode node = _snmpManager.Mib.GetByNodeName(nn);
            string off = node.Oid + firstoffstring;
            if (!x.ContainsKey(off))
                return;
            List<string> lst = new List<string>();
            Variable v = x[off];
            // A do-while is used because row .1 is known to exist; the column test then decides
            // whether the following variable is still part of this column.
            do
            {
                lst.Add(VariableToString(v));
                v = x.GetNext(v.Id);

            } while (node.Oid == v.Definition.Oid);
            sa = new string[lst.Count];
            lst.CopyTo(sa);
        }
        /// <summary>
        /// Byte-array version of the column walk; raw octets are kept without text decoding, and sa
        /// is left unchanged when row .1 is absent.
        /// </summary>
        private static void ReadByteArrayListFromSNMP(Enum nn, VariableList x, ref List<byte[]> sa)
        {
            MibNode node = _snmpManager.Mib.GetByNodeName(nn);
            string off = node.Oid + firstoffstring;
            if (!x.ContainsKey(off))
                return;
            List<byte[]> lst = new List<byte[]>();
            Variable v = x[off];
            do
            {
                lst.Add(v.Value.ToArray());
                v = x.GetNext(v.Id);

            } while (node.Oid == v.Definition.Oid);
            sa = new List<byte[]>(lst);
        }

        /// <summary>
        /// Walks the column from its .1 instance and stops once the definition changes, in the same
        /// way as ReadStringListFromSNMP; returnArray keeps the caller's value if that instance is
        /// absent.
        /// </summary>
        private static void ReadStringListFromSNMPoffset(Enum mibNode, VariableList vList, string offset, ref string[] returnArray)
        {
            MibNode node = _snmpManager.Mib.GetByNodeName(mibNode);
            string off = node.Oid + firstoffstring;
            if (!vList.ContainsKey(off))
                return;
            List<string> lst = new List<string>();
            Variable v = vList[off];
            do
            {
                lst.Add(VariableToString(v));
                v = vList.GetNext(v.Id);

            } while (node.Oid == v.Definition.Oid);
            returnArray = new string[lst.Count];
            lst.CopyTo(returnArray);
        }

        /// <summary>
        /// Starts at column + offset + ".0" and continues while the next id begins with column +
        /// offset as text. For example, offset ".4" starts at C.4.0 and collects C.4.1, C.4.2 and
        /// so on.
        /// </summary>
        private static void ReadStringListFromSNMPoffset2(Enum mibNode, VariableList vList, string offset, ref string[] returnArray)
        {
            MibNode node = _snmpManager.Mib.GetByNodeName(mibNode);
            string off = node.Oid + offset;
            if (!vList.ContainsKey(off + ".0"))
                return;
            List<string> lst = new List<string>();
            Variable v = vList[off + ".0"];
            // The prefix test is plain string StartsWith on the id, not a comparison of OID arcs.
            do
            {
                lst.Add(VariableToString(v));
                v = vList.GetNext(v.Id);

            } while (v.Id.StartsWith(off));
            returnArray = new string[lst.Count];
            lst.CopyTo(returnArray);
        }
        /// <summary>
        /// Byte-array version of the prefix walk from column + offset + ".0"; returnArray is
        /// untouched when that first instance is absent.
        /// </summary>
        private static void ReadByteArrayListFromSNMPoffset2(Enum mibNode, VariableList vList, string offset, ref List<byte[]> returnArray)
        {
            MibNode node = _snmpManager.Mib.GetByNodeName(mibNode);
            string off = node.Oid + offset;
            if (!vList.ContainsKey(off + ".0"))
                return;
            List<byte[]> lst = new List<byte[]>();
            Variable v = vList[off + ".0"];
            do
            {
                lst.Add(v.Value.ToArray());
                v = vList.GetNext(v.Id);

            } while (v.Id.StartsWith(off));
            returnArray = new List<byte[]>(lst);
        }


        /// <summary>
        /// Column walk producing bools through BoolFromVariable. When row .1 is missing, ba keeps
        /// its incoming array, which FillAccounting relies on for its defaults.
        /// </summary>
        private static void ReadBoolListFromSNMP(Enum nn, VariableList x, ref bool[] ba)
        {
            MibNode node = _snmpManager.Mib.GetByNodeName(nn);
            string off = node.Oid + firstoffstring;
            if (!x.ContainsKey(off))
                return;
            List<bool> lst = new List<bool>();
            Variable v = x[off];
            do
            {
                lst.Add(BoolFromVariable(v));
                v = x.GetNext(v.Id);

            } while (node.Oid == v.Definition.Oid);
            ba = new bool[lst.Count];
            lst.CopyTo(ba);
        }

        /// <summary>
        /// Column walk producing ints; a non-Integer value in any row throws at the cast.
        /// </summary>
        private static void ReadIntListFromSNMP(Enum nn, VariableList x, ref int[] ia)
        {
            MibNode node = _snmpManager.Mib.GetByNodeName(nn);
            string off = node.Oid + firstoffstring;
            if (!x.ContainsKey(off))
                return;
            List<int> lst = new List<int>();
            Variable v = x[off];
            do
            {
                lst.Add((v.Value as SimpleType.Integer).Value);
                v = x.GetNext(v.Id);

            } while (node.Oid == (v.Definition.Oid));
            ia = new int[lst.Count];
            lst.CopyTo(ia);
        }

        /// <summary>
        /// Unlike the other list readers, this one always assigns returnArray: it is an empty array
        /// when column + offset + ".1" is absent, so callers can read its Count without a null
        /// check.
        /// </summary>
        private static void ReadIntListFromSNMPoffset(Enum nn, VariableList x, ref int[] returnArray, string offset)
        {
            MibNode node = _snmpManager.Mib.GetByNodeName(nn);
            var vList = new List<int>();
            Variable v;
            // The walk stops on a change of column definition, not on the offset, so rows beyond
            // the offset's sub-index that belong to the same column are also collected.
            if (x.TryGetValue(node.Oid + offset + firstoffstring, out v))
                do
                {
                    vList.Add((v.Value as SimpleType.Integer).Value);
                    v = x.GetNext(v.Id);
                } while (node.Oid == (v.Definition.Oid));
            returnArray = new int[vList.Count];
            vList.CopyTo(returnArray);
        }


        /// <summary>
        /// Builds one input (tray) record per row of the prtInputIndex column under device 1.
        /// Columns that are absent give 0 for ints and leave strings at their default.
        /// </summary>
        private static void ReadInputsFromSNMP(VariableList x, ref gvdprtInput[] Inputs)
        {
            int[] ia = null;
            ReadIntListFromSNMPoffset(Mib.NodeName.prtInputIndex, x, ref ia,firstoffstring);
            Inputs = new gvdprtInput[ia.Count()];
            for (int j = 0; j < ia.Count(); j++)
            {
                Inputs[j] = new gvdprtInput();
                Inputs[j].Index = ia[j];
                // Other columns are read by position, not by the index value: for j = 2 the suffix
                // is ".1.3". This assumes the rows are numbered 1..n without gaps.
                string off = string.Format(".1.{0}",(j + 1));
                Inputs[j].Type = ReadIntFromSNMPoffset(Mib.NodeName.prtInputType, x, off);
                Inputs[j].DimUnit = ReadIntFromSNMPoffset(Mib.NodeName.prtInputDimUnit, x, off);
                Inputs[j].MediaDimFeedDirDeclared = ReadIntFromSNMPoffset(Mib.NodeName.prtInputMediaDimFeedDirDeclared, x, off);
                Inputs[j].MediaDimXFeedDirDeclared = ReadIntFromSNMPoffset(Mib.NodeName.prtInputMediaDimXFeedDirDeclared, x, off);
                Inputs[j].MediaDimFeedDirChosen = ReadIntFromSNMPoffset(Mib.NodeName.prtInputMediaDimFeedDirChosen, x, off);
                Inputs[j].MediaDimXFeedDirChosen = ReadIntFromSNMPoffset(Mib.NodeName.prtInputMediaDimXFeedDirChosen, x, off);
                Inputs[j].CapacityUnit = ReadIntFromSNMPoffset(Mib.NodeName.prtInputCapacityUnit, x, off);
                Inputs[j].MaxCapacity = ReadIntFromSNMPoffset(Mib.NodeName.prtInputMaxCapacity, x, off);
                Inputs[j].CurrentLevel = ReadIntFromSNMPoffset(Mib.NodeName.prtInputCurrentLevel, x, off);
                Inputs[j].Status = ReadIntFromSNMPoffset(Mib.NodeName.prtInputStatus, x, off);
                ReadStringFromSNMPoffset(Mib.NodeName.prtInputMediaName, x, off, ref Inputs[j].MediaName);
                ReadStringFromSNMPoffset(Mib.NodeName.prtInputName, x, off, ref Inputs[j].Name);
                Inputs[j].MediaWeight = ReadIntFromSNMPoffset(Mib.NodeName.dorrelorPrtInputMediaWeight, x, off);
                ReadStringFromSNMPoffset(Mib.NodeName.dorrelorPrtInputMediaType, x, off, ref Inputs[j].MediaType);
            }
        }
        /// <summary>
        /// Builds counter records from the counter index column. When the index list stays null,
        /// Counters is set to null so stale entries are dropped.
        /// </summary>
        private static void ReadCountersFromSNMP(VariableList x, ref gvdkipCounter[] Counters)
        {
            ulong[] ua = null;
            ReadULongListFromSNMP(Mib.NodeName.dorrelorCounterIndex, x, ref ua);
            if (ua != null)
            {
                Counters = new gvdkipCounter[ua.Count()];
                for (int j = 0; j < ua.Count(); j++)
                {
                    Counters[j] = new gvdkipCounter();
                    Counters[j].Index = (int)ua[j];
                    // Counter rows use a single-arc suffix, ".1", ".2" and so on, taken from the
                    // position j + 1, while Index holds the value read from the index column.
                    string off = string.Format(".{0}", j + 1);
                    ReadStringFromSNMPoffset(Mib.NodeName.dorrelorCounterDisplayName, x, off, ref Counters[j].DisplayName);
                    ReadStringFromSNMPoffset(Mib.NodeName.dorrelorCounterTotal, x, off, ref Counters[j].Total);
                    ReadStringFromSNMPoffset(Mib.NodeName.dorrelorCounterUnit, x, off, ref Counters[j].Unit);
                }
            }
            else
                Counters = null;
        }
        /// <summary>
        /// Colorant records are filled the same way as inputs, with suffix ".1.(j+1)" and row
        /// counts taken from prtMarkerColorantIndex under device 1.
        /// </summary>
        private static void ReadMarkerColorantsFromSNMP(VariableList x, ref gvdprtMarkerColorant[] Colorants)
        {
            int[] ia = null;
            ReadIntListFromSNMPoffset(Mib.NodeName.prtMarkerColorantIndex, x, ref ia, firstoffstring);
            Colorants = new gvdprtMarkerColorant[ia.Count()];
            for (int j = 0; j < Colorants.Count(); j++)
            {
                Colorants[j] = new gvdprtMarkerColorant();
                Colorants[j].Index = ia[j];
                string off = string.Format(".1.{0}",(j + 1));
                Colorants[j].Role = ReadIntFromSNMPoffset(Mib.NodeName.prtMarkerColorantRole, x, off);
                ReadStringFromSNMPoffset(Mib.NodeName.prtMarkerColorantValue, x, off, ref Colorants[j].Value);
            }
        }
        /// <summary>
        /// Version records come from the information index column; a null index list sets
        /// VersionInfo to null.
        /// </summary>
        private static void ReadVersionsFromSNMP(VariableList x, ref gvdkipInformation[] VersionInfo)
        {
            ulong[] ua = null;
            ReadULongListFromSNMP(Mib.NodeName.dorrelorInformationIndex, x, ref ua);
            if (ua != null)
            {
                VersionInfo = new gvdkipInformation[ua.Count()];
                for (int j = 0; j < ua.Count(); j++)
                {
                    VersionInfo[j] = new gvdkipInformation();
                    VersionInfo[j].Index = (int)ua[j];
                    string off = string.Format(".{0}",(j + 1));
                    ReadStringFromSNMPoffset(Mib.NodeName.dorrelorInformationDisplayName, x, off, ref VersionInfo[j].DisplayName);
                    ReadStringFromSNMPoffset(Mib.NodeName.dorrelorInformationVersion, x, off, ref VersionInfo[j].Version);
                }
            }
            else
                VersionInfo = null;
        }
        /// <summary>
        /// Pending-job records come from the queue index column, with suffix ".(j+1)"; a null index
        /// list sets PendingJobInfo to null.
        /// </summary>
        private static void ReadPendingJobsFromSNMP(VariableList x, ref gvdkipPendingJob[] PendingJobInfo)
        {
            ulong[] ua = null;
            ReadULongListFromSNMP(Mib.NodeName.dorrelorQueuePendingJobIndex, x, ref ua);
            if (ua != null)
            {
                PendingJobInfo = new gvdkipPendingJob[ua.Count()];
                for (int j = 0; j < ua.Count(); j++)
                {
                    PendingJobInfo[j] = new gvdkipPendingJob();
                    PendingJobInfo[j].Index = (int)ua[j];
                    string off = string.Format(".{0}",(j + 1));
                    ReadStringFromSNMPoffset(Mib.NodeName.dorrelorQueuePendingTitle, x, off, ref PendingJobInfo[j].dorrelorQueuePendingTitle);
                    ReadStringFromSNMPoffset(Mib.NodeName.dorrelorQueuePendingUserName, x, off, ref PendingJobInfo[j].dorrelorQueuePendingUserName);
                    ReadStringFromSNMPoffset(Mib.NodeName.dorrelorQueuePendingMediaName, x, off, ref PendingJobInfo[j].dorrelorQueuePendingMediaName);
                    // This column is the one VariableToString formats as a date and time instead
                    // of decoding it as UTF-8.
                    ReadStringFromSNMPoffset(Mib.NodeName.dorrelorQueuePendingLastSubmitted, x, off, ref PendingJobInfo[j].dorrelorQueuePendingLastSubmitted);
                    ReadStringFromSNMPoffset(Mib.NodeName.dorrelorQueuePendingStatus, x, off, ref PendingJobInfo[j].dorrelorQueuePendingStatus);
                    ReadStringFromSNMPoffset(Mib.NodeName.dorrelorQueuePendingState, x, off, ref PendingJobInfo[j].dorrelorQueuePendingState);
                }
            }
            else
                PendingJobInfo = null;
        }
        /// <summary>
        /// Always replaces CurrentJob: callers get either a new object with whatever of the three
        /// scalars were present, or null if any read threw.
        /// </summary>
        private static void ReadCurrentJobFromSNMP(VariableList x, ref drarezoCurrentJob CurrentJob)
        {
            CurrentJob = new drarezoCurrentJob();
            try
            {

                ReadStringFromSNMP(Mib.NodeName.dorrelorQueueCurrentJobTitle, x, ref CurrentJob.dorrelorQueueCurrentJobTitle);
                ReadStringFromSNMP(Mib.NodeName.dorrelorQueueCurrentJobStatus, x, ref CurrentJob.dorrelorQueueCurrentJobStatus);
                ReadStringFromSNMP(Mib.NodeName.dorrelorQueueCurrentJobState, x, ref CurrentJob.dorrelorQueueCurrentJobState);
            }
            catch
            {
                CurrentJob = null;
            }
        }
        /// <summary>
        /// colorants is only the fallback row count; the index column wins whenever it returns any
        /// rows.
        /// </summary>
        private static void ReadMarkerSuppliesFromSNMP(VariableList x, ref gvdprtMarkerSupplies[] MarkerSupplies, int colorants)
        {
            int[] ia = null;
            ReadIntListFromSNMPoffset(Mib.NodeName.prtMarkerSuppliesIndex, x, ref ia, firstoffstring);
            // For example, with no prtMarkerSuppliesIndex rows and colorants = 4, four records are
            // made with Index 1..4, and their other columns are read from ".1.1" to ".1.4".
            MarkerSupplies = new gvdprtMarkerSupplies[(ia != null) && (ia.Count() != 0) ? ia.Count() : colorants];
            for (int j = 0; j < MarkerSupplies.Count(); j++)
            {
                MarkerSupplies[j] = new gvdprtMarkerSupplies();
                MarkerSupplies[j].Index = ((ia != null) && (ia.Count() != 0) ? ia[j] : (j + 1));
                string off = string.Format(".1.{0}", (j + 1));
                MarkerSupplies[j].MarkerIndex = ReadIntFromSNMPoffset(Mib.NodeName.prtMarkerSuppliesMarkerIndex, x, off);
                MarkerSupplies[j].ColorantIndex = ReadIntFromSNMPoffset(Mib.NodeName.prtMarkerSuppliesColorantIndex, x, off);
                MarkerSupplies[j].Class = ReadIntFromSNMPoffset(Mib.NodeName.prtMarkerSuppliesClass, x, off);
                MarkerSupplies[j].Type = ReadIntFromSNMPoffset(Mib.NodeName.prtMarkerSuppliesType, x, off);
                ReadStringFromSNMPoffset(Mib.NodeName.prtMarkerSuppliesDescription, x, off, ref MarkerSupplies[j].Description);
                MarkerSupplies[j].SupplyUnit = ReadIntFromSNMPoffset(Mib.NodeName.prtMarkerSuppliesSupplyUnit, x, off);
                MarkerSupplies[j].MaxCapacity = ReadIntFromSNMPoffset(Mib.NodeName.prtMarkerSuppliesMaxCapacity, x, off);
                MarkerSupplies[j].Level = ReadIntFromSNMPoffset(Mib.NodeName.prtMarkerSuppliesLevel, x, off);
            }
        }
        /// <summary>
        /// Marker records are filled from prtMarkerIndex rows under device 1.
        /// ReadIntListFromSNMPoffset never yields null, so Markers is at least an empty array.
        /// </summary>
        private static void ReadMarkersFromSNMP(VariableList x, ref gvdprtMarker[] Markers)
        {
            int[] ia = null;
            ReadIntListFromSNMPoffset(Mib.NodeName.prtMarkerIndex, x, ref ia, firstoffstring);
            Markers = new gvdprtMarker[ia.Count()];
            for (int j = 0; j < Markers.Count(); j++)
            {
                Markers[j] = new gvdprtMarker();
                Markers[j].Index = ia[j];
                string off = string.Format(".1.{0}", (j + 1));
                Markers[j].MarkTech = ReadIntFromSNMPoffset(Mib.NodeName.prtMarkerMarkTech, x, off);
                Markers[j].CounterUnit = ReadIntFromSNMPoffset(Mib.NodeName.prtMarkerCounterUnit, x, off);
                Markers[j].LifeCount = ReadCounterFromSNMPoffset(Mib.NodeName.prtMarkerLifeCount, x, off);
                Markers[j].PowerOnCount = ReadCounterFromSNMPoffset(Mib.NodeName.prtMarkerPowerOnCount, x, off);
                Markers[j].ProcessColorants = ReadIntFromSNMPoffset(Mib.NodeName.prtMarkerProcessColorants, x, off);
                Markers[j].SpotColorants = ReadIntFromSNMPoffset(Mib.NodeName.prtMarkerSpotColorants, x, off);
                Markers[j].AddressabilityUnit = ReadIntFromSNMPoffset(Mib.NodeName.prtMarkerAddressabilityUnit, x, off);
                Markers[j].AddressabilityFeedDir = ReadIntFromSNMPoffset(Mib.NodeName.prtMarkerAddressabilityFeedDir, x, off);
                Markers[j].AddressabilityXFeedDir = ReadIntFromSNMPoffset(Mib.NodeName.prtMarkerAddressabilityXFeedDir, x, off);
                Markers[j].NorthMargin = ReadIntFromSNMPoffset(Mib.NodeName.prtMarkerNorthMargin, x, off);
                Markers[j].SouthMargin = ReadIntFromSNMPoffset(Mib.NodeName.prtMarkerSouthMargin, x, off);
                Markers[j].WestMargin = ReadIntFromSNMPoffset(Mib.NodeName.prtMarkerWestMargin, x, off);
                Markers[j].EastMargin = ReadIntFromSNMPoffset(Mib.NodeName.prtMarkerEastMargin, x, off);
                Markers[j].Status = ReadIntFromSNMPoffset(Mib.NodeName.prtMarkerStatus, x, off);
            }
        }

        /// <summary>
        /// Fills the general status object. The system-group scalars come first, then values of the
        /// first interface and first hrDevice (suffix ".1"), the parsed model name, and the tables.
        /// </summary>
        public static void FillStatus(drarezoStatusInfo ks, VariableList x)
        {

            ReadStringFromSNMP(NodeName.sysDescr, x, ref ks.DeviceDescr);
            ReadStringFromSNMP(NodeName.sysName, x, ref ks.sysName);
            ks.DeviceUpTime = ReadTimeTicksFromSNMP(NodeName.sysUpTime, x);
            // ifPhysAddress.1 is the first interface's hardware address; it is stored as raw bytes
            // and stays null when absent.
            ks.MACAddress = ReadByteArrayFromSNMPoffset(NodeName.ifPhysAddress, x, firstoffstring);
            ks.hrDeviceStatus = ReadIntFromSNMPoffset(Mib.NodeName.hrDeviceStatus, x, firstoffstring);
            ks.hrDeviceType = ReadIntFromSNMPoffset(Mib.NodeName.hrDeviceType, x, firstoffstring);
            ks.hrPrinterStatus = ReadIntFromSNMPoffset(Mib.NodeName.hrPrinterStatus, x, firstoffstring);
            ReadStringFromSNMP(Mib.NodeName.dorrelorQueueCurrentDisplayPrinterState, x, ref ks.dorrelorQueueCurrentDisplayPrinterState);
            ks.DeviceID = ReadByteArrayFromSNMP(Mib.NodeName.dorrelorPrinterDeviceId, x);
            string deviceId = null;
            ReadStringFromSNMPoffset(Mib.NodeName.hrDeviceDescr, x, firstoffstring, ref deviceId);
            // hrDeviceDescr is parsed as a key:value; list. "MFG:ABC;MDL:500;" gives ModelName
            // "ABC 500"; a value without its closing ';' runs to the end. A description without
            // both tags leaves ModelName as it was.
            if (deviceId != null && deviceId.Contains("MFG:") && deviceId.Contains("MDL:"))
            {
                int start = 4 + deviceId.IndexOf("MFG:");
                int end = deviceId.IndexOf(';', start);
                String mfg = end < 0 ? deviceId.Substring(start) : deviceId.Substring(start, end - start);
                start = 4 + deviceId.IndexOf("MDL:");
                end = deviceId.IndexOf(';', start);
                String mdl = end < 0 ? deviceId.Substring(start) : deviceId.Substring(start, end - start);
                ks.ModelName = mfg + " " + mdl;
            }
            ReadStringFromSNMPoffset(Mib.NodeName.prtGeneralPrinterName, x, firstoffstring, ref ks.PrinterName);
            ks.hrPrinterDetectedErrorState = ReadByteArrayFromSNMPoffset(Mib.NodeName.hrPrinterDetectedErrorState, x, firstoffstring);
            ReadStringFromSNMP(Mib.NodeName.dorrelorLocalizationCurrentLocalization, x, ref ks.prtGeneralCurrentLocalization);

            ReadInputsFromSNMP(x, ref ks.InputInfos);

            // A failure while reading counters is swallowed, so the remaining status fields are
            // still filled. In that case CounterInfos keeps whatever it held before.
            try
            {
                ReadCountersFromSNMP(x, ref ks.CounterInfos);
            }
            catch
            {
            }
            // Markers must be read before supplies, because the sum of their ProcessColorants is
            // the fallback supply count.
            ReadMarkersFromSNMP(x, ref ks.MarkerInfos);
            ks.NumberOfColorants = 0;
            for (int i = 0; i < ks.MarkerInfos.Length; i++)
            {
                ks.NumberOfColorants += ks.MarkerInfos[i].ProcessColorants;
            }
            // Colorants are read after supplies; the supply count does not depend on them.
            ReadMarkerSuppliesFromSNMP(x, ref ks.MarkerSuppliesInfos, ks.NumberOfColorants);
            ReadMarkerColorantsFromSNMP(x, ref ks.MarkerColorantInfos);
            ReadCurrentJobFromSNMP(x, ref ks.dorrelorQueueCurrentJob);
        }

        /// <summary>
        /// Fills only the version list; it is a separate entry point so a reader type can walk a
        /// smaller subtree.
        /// </summary>
        public static void FillVersions(drarezoVersionInfo ki, VariableList x)
        {
            ReadVersionsFromSNMP(x, ref ki.VersionInfos);
        }
        /// <summary>
        /// Fills only the pending-job list, for the same reason.
        /// </summary>
        public static void FillPendingJobs(drarezoPendingJobInfo pi, VariableList x)
        {
            ReadPendingJobsFromSNMP(x, ref pi.PendingJobInfos);
        }
        /// <summary>
        /// Fills the full user-interface data object: status, then accounting, exit trays, the five
        /// preset lists, configurations and paper sizes. Paper sizes from the device are followed
        /// by locally defined user forms.
        /// </summary>
        public static void FillUiData(drarezoPdUiData kpud, VariableList x)
        {
            FillStatus(kpud.dorrelorStatus, x);
            FillAccounting(kpud.dorrelorAccounting, x);
            ReadgvdExitTrayLocationListFromSNMP(x, ref kpud.dorrelorExitTrayLocations);
            ReadgvdintPresetListFromSNMP(x, ref kpud.dorrelorPSPresets, new Mib.NodeName[] { Mib.NodeName.dorrelorPSPresetListValues, Mib.NodeName.dorrelorPSPresetListNames, Mib.NodeName.dorrelorPSPresetListIsDefault });
            ReadgvdintPresetListFromSNMP(x, ref kpud.dorrelorHPGLPresets, new Mib.NodeName[] { Mib.NodeName.dorrelorHPGLPresetListValues, Mib.NodeName.dorrelorHPGLPresetListNames, Mib.NodeName.dorrelorHPGLPresetListIsDefault });
            ReadgvdintPresetListFromSNMP(x, ref kpud.dorrelorQualityPresets, new Mib.NodeName[] { Mib.NodeName.dorrelorQualityPresetListValues, Mib.NodeName.dorrelorQualityPresetListNames, Mib.NodeName.dorrelorQualityPresetListIsDefault });
            ReadgvdintPresetListFromSNMP(x, ref kpud.dorrelorStampPresets, new Mib.NodeName[] { Mib.NodeName.dorrelorStampPresetListValues, Mib.NodeName.dorrelorStampPresetListNames, Mib.NodeName.dorrelorStampPresetListIsDefault });
            ReadgvdintPresetListFromSNMP(x, ref kpud.dorrelorFolderPresets, new Mib.NodeName[] { Mib.NodeName.dorrelorFolderPresetListValues, Mib.NodeName.dorrelorFolderPresetListNames, Mib.NodeName.dorrelorFolderPresetListIsDefault });
            ReadgvdConfigurationListFromSNMP(x, ref kpud.dorrelorConfigurations);
            ReadgvdPaperSizeListFromSNMP(x, ref kpud.dorrelorPaperSizes);
            // User forms are appended after the device's sizes, so dorrelorPaperSizes must be
            // non-null by this point whenever any form exists.
            var ps = PrintServerForms.GetUserForms();

            if (ps.Length > 0)
            {
                int offset = kpud.dorrelorPaperSizes.Length;
                Array.Resize(ref kpud.dorrelorPaperSizes, offset + ps.Length);
                for (int i = 0; i < ps.Length; i++)
                {
                    // Appended forms get ids counting down from -2: the first form is -2, the
                    // second -3, and so on.
                    kpud.dorrelorPaperSizes[offset + i] = new drarezoPaperSize(ps[i].pName, (uint)ps[i].Size.cx, (uint)ps[i].Size.cy, (uint)(-2 - i));
                }
            }
            ReadgvdMediaTypeListFromSNMP(x, ref kpud.drarezoMediaTypes);
        }

        /// <summary>
        /// Performs a one-shot read into kxi, creating it when null. On success it records the
        /// agent's IP address, fills kxi and returns true. Any exception resets kxi and returns
        /// false, so a caller always receives a usable object.
        /// </summary>
        public static bool ReadOnce<T>(LantavoDorrelorAgent ka, ref T kxi, string snmpCommunity = "public") where T : SnmpRead, new()
        {

            if (kxi == null)
                kxi = new T();
            try
            {
                // The IP address is stored only after Read returns, so a failed read does not
                // label the reset data with this agent's address.
                VariableList vList = kxi.Read(ka, _snmpManager, snmpCommunity);
                kxi.IpAddress = ka.IpAddress;
                kxi.Fill(vList);
                return true;
            }
            catch (Exception e)
            {
                kxi.Reset();
            }
            return false;
        }

        /// <summary>
        /// Polling thread body for one device; arg must be a DorrelorAgentAccess. It walks the
        /// device's subtree over SNMPv2c with community "public" on port 161, fills m.Data,
        /// publishes it, and then loops for as long as no exception escapes.
        /// </summary>
        public static void DoSnmpWork<T>(Object arg) where T:SnmpRead, new()
        {
            DorrelorAgentAccess k = (DorrelorAgentAccess)arg;
            MakeAvailable<T> m = new MakeAvailable<T>(k.agent);
            Int64 time = DateTime.UtcNow.Ticks;
            bool gotMib = false;
            try
            {
                // The socket is closed when this block ends, whether the walk succeeds or throws.
                using SnmpSocket ss = new SnmpSocket(_snmpManager);
                IPAddress i = IPAddress.Parse(k.agent.IpAddress);
                Dart.Snmp.IPEndPoint ep = new Dart.Snmp.IPEndPoint(k.agent.IpAddress, i.AddressFamily, 161);
                // The initial walk; rootOid selects which subtree the reader type T wants.
                VariableList vl = ss.Walk(m.Data.rootOid, SnmpVersion.Two, "public", null, ep, 3, 100);
                
                m.Data.Fill(vl);
                m.PutOut(false);
                gotMib = true;
            }
            catch (Exception ex)
            {
                // When the first walk fails, data kept from a previous access is looked up and
                // published instead, and the info mutex is released here.
                T t = default(T);
                PreviousAccess<T>.Find(ref k.agent, ref t);
                m.Data = t;
                m.PutOut(false);
                m.InfoMutex.ReleaseMutex();
                m.ShadowInfoMutex = false;
            }
            // The start semaphore is released on both paths, after the first publish, so a caller
            // waiting on it sees either fresh or previous data.
            k.startSemaphore.Release();
            try
            {
                // This loop has no exit of its own; it ends only when an exception escapes the
                // inner code and reaches the outer catch.
                while (true)
                {
                    // After a successful poll the thread waits for an update request; after a
                    // failure it calls IgnoreUpdateRequest instead.
                    if (gotMib)
                        m.WaitForUpdateRequest();
                    else
                        m.IgnoreUpdateRequest();
                    time = DateTime.UtcNow.Ticks;
                    if (gotMib)
                    {
                        // Ticks are 100 ns units. With TickTimeout = 10,000,000 (one second), a
                        // request within one second of m.Time is skipped and the data published
                        // earlier stays in place.
                        if (m.Time + m.Data.TickTimeout >= time)
                            continue;
                    }

                    try
                    {
                        using SnmpSocket ss = new SnmpSocket(_snmpManager);
                        IPAddress i = IPAddress.Parse(k.agent.IpAddress);
                        Dart.Snmp.IPEndPoint ep = new Dart.Snmp.IPEndPoint(k.agent.IpAddress, i.AddressFamily, 161);
                        VariableList vl = ss.Walk(m.Data.rootOid, SnmpVersion.Two, "public", null, ep, 3, 100);
                        m.Data.Fill(vl);
                        m.PutOut(true);
                        gotMib = true;
                    }
                    catch
                    {
                        m.Data.Reset();
                        m.PutOut(true);
                        gotMib = false;
                        // On a failed poll the data is reset and published. A wake-up packet is
                        // then sent to the device's MAC address, and the thread pauses for 60 s
                        // before the next pass.
                        LantavoDorrelorAgent.SendWakeupPacket(k.agent.GetMacAddress());
                        Thread.Sleep(60 * 1000);
                    }

                }
            }
            catch( Exception x)
            {
                // An exception escaping the loop disposes the MakeAvailable wrapper and ends the
                // thread.
                m.Dispose();
            }

        }

        /// <summary>
        /// Fills accounting information: three query flags, the session salt with a local
        /// timestamp, and three entries. Entries must hold at least three elements: entry 0 uses
        /// the first entry-list group plus prefix scalars, and entries 1 and 2 use the element
        /// columns at instances .1 and .2.
        /// </summary>
        public static void FillAccounting(drarezoAccountingInfo kai, VariableList x)
        {
            // These defaults survive when the results column is absent, because
            // ReadBoolListFromSNMP then leaves the array untouched.
            bool[] boolResults = new bool[] { true, true, true };
            ReadBoolListFromSNMP(Mib.NodeName.dorrelorAccountingQueryResults, x, ref boolResults);
            // A present column with fewer than three rows leaves all three flags at their previous
            // values.
            if (boolResults.Count() >= 3)
            {
                kai.printerDriverUnifiedAccounting = boolResults[0];
                kai.clearAfterPrint = boolResults[1];
                kai.ignoreRequiredMember = boolResults[2];
            }
            kai.sessionSalt = ReadByteArrayFromSNMP(Mib.NodeName.dorrelorAccountingSaltSessionSalt, x);
            // The salt timestamp is a Windows file time (100 ns units) taken when this read
            // completes, not a time reported by the device.
            kai.saltTime = DateTime.UtcNow.ToFileTime();
            // Entry 0 uses the Query columns; its access, default and label are scalars (".0"),
            // unlike entries 1 and 2.
            ReadEntryListFromSNMP(x, ref kai.Entries, 0);
            UpdateAccountingInfo(ReadIntFromSNMP(Mib.NodeName.dorrelorAccountingEntryPrefixAccess, x), kai.Entries[0]);
            ReadStringFromSNMP(Mib.NodeName.dorrelorAccountingEntryPrefixDefault, x, ref kai.Entries[0].defaultValue);
            ReadStringFromSNMP(Mib.NodeName.dorrelorAccountingEntryPrefixLabel, x, ref kai.Entries[0].label);
            // Entries 1 and 2 use the Prefix columns with row prefixes ".1" and ".2"; their
            // access, default, label and type id are read from the element columns at the same
            // instance.
            ReadEntryListFromSNMP(x, ref kai.Entries, 1);
            string off = ".1";
            UpdateAccountingInfo(ReadIntFromSNMPoffset(Mib.NodeName.dorrelorAccountingEntryElementAccess, x, off), kai.Entries[1]);
            ReadStringFromSNMPoffset(Mib.NodeName.dorrelorAccountingEntryElementDefault, x, off, ref kai.Entries[1].defaultValue);
            ReadStringFromSNMPoffset(Mib.NodeName.dorrelorAccountingEntryElementLabel, x, off, ref kai.Entries[1].label);
            kai.Entries[1].typeId = ReadIntFromSNMPoffset(Mib.NodeName.dorrelorAccountingEntryElementTypeID, x, off);
            off = ".2";
            ReadEntryListFromSNMP(x, ref kai.Entries, 2);
            UpdateAccountingInfo(ReadIntFromSNMPoffset(Mib.NodeName.dorrelorAccountingEntryElementAccess, x, off), kai.Entries[2]);

            ReadStringFromSNMPoffset(Mib.NodeName.dorrelorAccountingEntryElementDefault, x, off, ref kai.Entries[2].defaultValue);
            ReadStringFromSNMPoffset(Mib.NodeName.dorrelorAccountingEntryElementLabel, x, off, ref kai.Entries[2].label);
            kai.Entries[2].typeId = ReadIntFromSNMPoffset(Mib.NodeName.dorrelorAccountingEntryElementTypeID, x, off);
        }

        /// <summary>
        /// Stores the access value on the given entry; FillAccounting calls it with the value read just
        /// before.
        /// </summary>
        private static void UpdateAccountingInfo(int intValue, drarezoAccountingEntry accountingEntry)
        {
            accountingEntry.access = intValue;
        }

        /// <summary>
        /// The static constructor passes this property's value to the Manager when the type is
        /// first used; assigning it later does not reach that manager.
        /// </summary>
        public static System.ComponentModel.IContainer components { get; set; }
    }
}
