/*
 * Finds filter implementations through MEF in this assembly and, if the folder exists, in a
 * plugins folder beside the executable. It then lists their metadata and builds new filter
 * instances by GUID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Branelor.CMOS.Filter
{
    public class LibModel
    {
        const string RelPluginPath = "plugins";

        [ImportMany]
        private IEnumerable<ExportFactory<IFilterItem, IFilterItemMeta>> FilterFactories { get; set; }

        public LibModel()
        {
            var catalog = new AggregateCatalog();
            catalog.Catalogs.Add(new AssemblyCatalog(typeof(LibModel).Assembly));
            var pluginPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), RelPluginPath);
            // The plugins folder is optional; without it, only filters exported from this assembly
            // are found.
            if (Directory.Exists(pluginPath))
            {
                catalog.Catalogs.Add(new DirectoryCatalog(pluginPath));
            }

            var container = new CompositionContainer(catalog);
            try
            {
                container.ComposeParts(this);
            }
            catch (CompositionException compositionException)
            {
                // Composition errors are written to the console and are not rethrown.
                Console.WriteLine(compositionException.ToString());
            }
        }

        public IFilterItem CreateFilterItem(string guid)
        {
            // Both GUIDs go through Guid.Parse, so textual differences such as letter case still
            // match; a malformed GUID throws FormatException.
            var filterFactory = FilterFactories.FirstOrDefault(x => Guid.Parse(x.Metadata.Guid) == Guid.Parse(guid));

            if (filterFactory == null)
            {
                throw new ArgumentException(string.Format("Filter GUID '{0}' unknown", guid), "guid");
            }

            var item = filterFactory.CreateExport().Value;
            // Meta is attached before Initialize so the new item can read its own metadata there.
            item.Meta = filterFactory.Metadata;
            item.Initialize();

            return item;
        }

        public List<IFilterItemMeta> GetFilterMeta()
        {
            return FilterFactories.Select(factory => factory.Metadata).ToList();
        }
    }
}
