/*
 * Checks by reflection that each public settable string, bool or pending-job collection property
 * of DorrelorPrinter raises PropertyChanged under its own name, collecting every miss before one
 * assert.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using De.Lantavo.DorrelorStatus;
using Xunit;

namespace DorrelorStatus.Tests
{
    public class DorrelorPrinterTests
    {
        [Fact]
        public void EveryPropertyReportsItsChangeUnderItsOwnName()
        {
            var properties = typeof(DorrelorPrinter).GetProperties().Where(p => p.CanWrite && p.SetMethod.IsPublic && (p.PropertyType == typeof(string) || p.PropertyType == typeof(bool) || p.PropertyType == typeof(ObservableCollection<DorrelorPendingJob>)));
            var missed = new List<string>();
            foreach (var property in properties)
            {
                var printer = new DorrelorPrinter();
                var raised = new List<string>();
                printer.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
                // Each value differs from the fresh printer's own (bool flipped, text "changed", a
                // new collection), so a setter that ignores unchanged values still has to raise.
                property.SetValue(printer, property.PropertyType == typeof(bool) ? !(bool)property.GetValue(printer) : property.PropertyType == typeof(string) ? "changed" : (object)new ObservableCollection<DorrelorPendingJob>());
                if (!raised.Contains(property.Name))
                    missed.Add(property.Name);
            }
            Assert.Empty(missed);
        }
    }
}
