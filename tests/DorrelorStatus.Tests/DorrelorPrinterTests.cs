using System.Collections.Generic;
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
            var properties = typeof(DorrelorPrinter).GetProperties().Where(p => p.CanWrite && p.SetMethod.IsPublic && (p.PropertyType == typeof(string) || p.PropertyType == typeof(bool)));
            var missed = new List<string>();
            foreach (var property in properties)
            {
                var printer = new DorrelorPrinter();
                var raised = new List<string>();
                printer.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
                property.SetValue(printer, property.PropertyType == typeof(bool) ? (object)!(bool)property.GetValue(printer) : "changed");
                if (!raised.Contains(property.Name))
                    missed.Add(property.Name);
            }
            Assert.Empty(missed);
        }
    }
}
