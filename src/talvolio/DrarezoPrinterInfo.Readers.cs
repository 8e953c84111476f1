/*
 * The readers of DrarezoPrinterInfo that the Fill methods call besides those of the main file:
 * unsigned table columns, counters, time ticks and the preset lists of the user-interface data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dart.Snmp;

namespace talvolio
{
    public static partial class DrarezoPrinterInfo
    {
        private static ulong UnsignedFromVariable(Variable v)
        {
            var u = v.Value as SimpleType.Unsigned;
            return u != null ? u.Value : (ulong)(v.Value as SimpleType.Integer).Value;
        }

        /// <summary>
        /// Reads a column from row ".1" on; sa stays null when the column is absent.
        /// </summary>
        private static void ReadULongListFromSNMP(Enum nn, VariableList x, ref ulong[] sa)
        {
            MibNode node = _snmpManager.Mib.GetByNodeName(nn);
            Variable v;
            if (!x.TryGetValue(node.Oid + firstoffstring, out v))
                return;
            var lst = new List<ulong>();
            do
            {
                lst.Add(UnsignedFromVariable(v));
                v = x.GetNext(v.Id);
            } while (node.Oid == v.Definition.Oid);
            sa = lst.ToArray();
        }

        /// <summary>Returns 0 when the instance is absent.</summary>
        private static uint ReadCounterFromSNMPoffset(Enum nn, VariableList x, string offset)
        {
            MibNode node = _snmpManager.Mib.GetByNodeName(nn);
            Variable a;
            return x.TryGetValue(node.Oid + offset, out a) ? (uint)UnsignedFromVariable(a) : 0;
        }

        private static uint ReadTimeTicksFromSNMP(Enum nn, VariableList x)
        {
            return ReadCounterFromSNMPoffset(nn, x, ".0");
        }

        /// <summary>names holds the value, name and is-default columns of one preset list.</summary>
        private static void ReadgvdintPresetListFromSNMP(VariableList x, ref gvdintPreset[] presets, Mib.NodeName[] names)
        {
            int[] values = null;
            string[] labels = null;
            ReadIntListFromSNMP(names[0], x, ref values);
            ReadStringListFromSNMP(names[1], x, ref labels);
            if (values == null || labels == null)
                return;
            presets = values.Zip(labels, (value, label) => new gvdintPreset(label, value)).ToArray();
            for (uint i = 0; i < presets.Length; i++)
                presets[i].index = i + 1;
        }

        // The printer's MIB of this version names no nodes for the following lists, so they are
        // left as they are.
        private static void ReadgvdExitTrayLocationListFromSNMP(VariableList x, ref drarezoExitTrayLocation[] trays)
        {
        }

        private static void ReadgvdConfigurationListFromSNMP(VariableList x, ref drarezoConfiguration[] configurations)
        {
        }

        private static void ReadgvdPaperSizeListFromSNMP(VariableList x, ref drarezoPaperSize[] paperSizes)
        {
            if (paperSizes == null)
                paperSizes = new drarezoPaperSize[0];
        }

        private static void ReadgvdMediaTypeListFromSNMP(VariableList x, ref drarezoMediaType[] mediaTypes)
        {
        }
    }
}
