using System;
using System.IO;
using System.Threading.Tasks;
using Branelor.CMOS.Filter;
using Branelor.Hdf5.FileIO;
using Branelor.Tools;

namespace Branelor.CMOS.FileIO
{
    /// <summary>
    /// Writes the program's HDF5 files (result files, tools exports, templates and filter
    /// pipelines) and reads templates back. A result file holds a new file ID, the lab book and the
    /// tool groups the content writer adds; a template holds the tool groups only. The content is
    /// written and read by delegates, so each caller decides which tools take part.
    /// </summary>
    public static class ControlHdf5IO
    {
        /// <summary>
        /// Writes tool groups into an open file.
        /// </summary>
        public delegate void H5ContentWriter(Writer writer);

        /// <summary>
        /// Writes tool groups into an open file, asynchronously.
        /// </summary>
        public delegate Task H5ContentWriterAsync(Writer writer);

        /// <summary>
        /// Reads tool groups from a file the CMOS reader has opened.
        /// </summary>
        public delegate void H5TemplateContentReader(Reader reader);

        /// <summary>
        /// Writes a result file: the file ID, the lab book and what <paramref name="contentWriter"/>
        /// writes. An existing file is replaced, except a raw data file, which keeps its recording
        /// and gets the results added.
        /// </summary>
        /// <returns>OK, or the error that stopped the writing.</returns>
        public static ExtendedResultTuple SaveResultsToFile(string fileName, LabBook labBook, H5ContentWriter contentWriter)
        {
            Writer writer = new Writer();
            try
            {
                OpenForResults(writer, fileName);
                labBook.Write(writer.Root);
                contentWriter(writer);
                return ExtendedResultTuple.CreateOkTuple();
            }
            catch (Exception ex)
            {
                return ExtendedResultTuple.CreateFailTuple(ex);
            }
            finally
            {
                writer.Close();
            }
        }

        /// <summary>
        /// Writes a result file as <see cref="SaveResultsToFile"/> does, with an asynchronous
        /// content writer.
        /// </summary>
        public static async Task<ExtendedResultTuple> SaveResultsToFileAsync(string fileName, LabBook labBook, H5ContentWriterAsync contentWriter)
        {
            Writer writer = new Writer();
            try
            {
                OpenForResults(writer, fileName);
                labBook.Write(writer.Root);
                await contentWriter(writer);
                return ExtendedResultTuple.CreateOkTuple();
            }
            catch (Exception ex)
            {
                return ExtendedResultTuple.CreateFailTuple(ex);
            }
            finally
            {
                writer.Close();
            }
        }

        /// <summary>
        /// Writes a template (or a filter pipeline) file: a new file holding what
        /// <paramref name="contentWriter"/> writes, without a lab book.
        /// </summary>
        public static ExtendedResultTuple SaveTemplateToFile(string fileName, H5ContentWriter contentWriter)
        {
            Writer writer = new Writer();
            try
            {
                writer.Create(fileName);
                contentWriter(writer);
                return ExtendedResultTuple.CreateOkTuple();
            }
            catch (Exception ex)
            {
                return ExtendedResultTuple.CreateFailTuple(ex);
            }
            finally
            {
                writer.Close();
            }
        }

        /// <summary>
        /// Opens a template (or any file of the tools) with the CMOS reader, lets
        /// <paramref name="contentReader"/> read its tool groups and closes it. The content reader
        /// runs on the caller's context.
        /// </summary>
        public static async Task<ExtendedResultTuple> LoadTemplateFromFile(string fileName, H5TemplateContentReader contentReader)
        {
            Reader reader = new Reader();
            try
            {
                await reader.OpenFile(fileName, false);
                contentReader(reader);
                return ExtendedResultTuple.CreateOkTuple();
            }
            catch (Exception ex)
            {
                return ExtendedResultTuple.CreateFailTuple(ex);
            }
            finally
            {
                reader.CloseFile();
            }
        }

        /// <summary>
        /// Creates a content reader that loads the filter settings and pipeline of the file's filter
        /// group into <paramref name="settings"/> and <paramref name="pipeModel"/>.
        /// </summary>
        /// <exception cref="InvalidDataException">Raised by the reader when the file holds no filter group.</exception>
        public static H5TemplateContentReader CreateFilterPipelineReader(SettingsFilterTool settings, PipeModel pipeModel)
        {
            return reader =>
            {
                foreach (Hdf5Group group in reader.FileMeta.CustomData.Values)
                {
                    Identifier id = new Identifier();
                    id.Read(group);
                    if (id.TypeID == FilterTool.TypeID)
                    {
                        FilterToolHdf5IO.DataIO dataIO = new FilterToolHdf5IO.DataIO { SettingsFilterTool = settings, PipeModel = pipeModel };
                        new FilterToolHdf5IO(id, dataIO).Import(group);
                        return;
                    }
                }
                throw new InvalidDataException(reader.RawDataFile + " holds no filter pipeline.");
            };
        }

        /// <summary>
        /// Creates a content writer that writes <paramref name="settings"/> and
        /// <paramref name="pipeModel"/> as the filter group of the tool <paramref name="filterId"/>.
        /// </summary>
        public static H5ContentWriter CreateFilterPipelineWriter(Identifier filterId, SettingsFilterTool settings, PipeModel pipeModel)
        {
            return writer => FilterTool.SaveH5(writer, new FilterToolHdf5IO.DataIO { SettingsFilterTool = settings, PipeModel = pipeModel }, filterId);
        }

        /// <summary>
        /// Opens a raw data file (one that holds its own recording) for adding results; creates any
        /// other file anew.
        /// </summary>
        private static void OpenForResults(Writer writer, string fileName)
        {
            if (File.Exists(fileName) && HoldsRecording(fileName))
            {
                writer.Open(fileName);
            }
            else
            {
                writer.Create(fileName);
            }
        }

        private static bool HoldsRecording(string fileName)
        {
            Hdf5File file;
            try
            {
                file = Hdf5File.Open(fileName, false);
            }
            catch (IOException)
            {
                // Not an HDF5 file: it is replaced.
                return false;
            }
            try
            {
                return file.Root.Groups.Contains(Hdf5File.AcquisitionName) && file.Root.GetExternalLinkTarget(Hdf5File.AcquisitionName) == null;
            }
            finally
            {
                file.Close();
            }
        }
    }
}
