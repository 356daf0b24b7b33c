/*
 * Builds a block search index for drawing libraries. It reads a list of files and folders, expands
 * the folders into their .dwg and .dwt files, and checks each drawing's metadata folder: a cached
 * result.json plus encode.cbor still counts when its recorded checksum matches the drawing's
 * current hash. Each drawing that needs work goes through two stages: AcCoreConsole with an
 * extractor module writes result.json and SVGs, then an encoder turns the listed block
 * representations into encode.cbor. In batch mode a producer task exports drawings one at a time
 * into a blocking collection, and the consumer groups them into runs of BlockEncoder.exe;
 * otherwise all drawings start at once and each is encoded through a WebSocket service started by
 * the local launcher. Unless the run is partial, sibling metadata folders that belong to no listed
 * drawing are deleted.
 */
using System.Net.WebSockets;
using System.Text;
using System.IO.Compression;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using AcDasLocalLauncherLib;

namespace AcBlockIndexPipeline
{
    /// <summary>
    /// Holds the options and configuration for one run; Run is the only public entry and drives
    /// every other method.
    /// </summary>
    class IndexPipeline
    {
        /// <summary>
        /// Command-line options read throughout: library list, index root, version, engine and
        /// report folders, and the Local, Partial, SkipCheck and Verbose switches.
        /// </summary>
        private Options opts;
        /// <summary>
        /// Pipeline settings: processing mode, encode batch size, the CRX flag and the DasLocal
        /// exporter and encoder configurations, whose JobTimeout bounds each engine run.
        /// </summary>
        private IndexPipelineConfiguration config;

        public IndexPipeline(Options _opts, IndexPipelineConfiguration _config)
        {
            this.opts = _opts;
            this.config = _config;
            // Sets the logger's verbose flag before Run logs anything.
            Logger.Instance.Verb = opts.Verbose;
        }

        /// <summary>
        /// ValidateFiles must run before CleanCache, because it creates each drawing's metadata
        /// folder and collects the folders to keep. Cleanup runs before the empty check, so stale
        /// folders are removed even when nothing needs reindexing.
        /// </summary>
        public void Run()
        {
            // Each line is taken as a path exactly as written; a blank line matches neither a file
            // nor a folder and is logged as skipped.
            List<string> libraryList = File.ReadAllLines(opts.LibraryList).ToList<string>();
            Logger.Instance.Log("Libraries:");
            Logger.Instance.Log(string.Join("\n", libraryList));
            List<string> dwgFiles = ExpandLibraries(libraryList);
            Logger.Instance.Log($"\nFound {dwgFiles.Count} DWG Files");
            var (filesToIndex, dwgMetaDataFolders) = ValidateFiles(dwgFiles);
            // A partial run keeps every existing metadata folder, while a full run deletes sibling
            // folders that this run's drawings did not produce.
            if (!opts.Partial) CleanCache(dwgMetaDataFolders);

            if (filesToIndex.Count == 0)
            {
                Logger.Instance.Log("No files to (re)index.");
                return;
            }
            Logger.Instance.Log("\nFilesToIndex:");
            Logger.Instance.Log(string.Join("\n", filesToIndex));

            IndexFiles(filesToIndex);
        }

        /// <summary>
        /// A line naming an existing file is kept whatever its extension, and a folder contributes
        /// only its top-level files. Nothing is de-duplicated, so a drawing listed both directly
        /// and through its folder appears twice.
        /// </summary>
        private List<string> ExpandLibraries(List<string> libraryList)
        {
            List<string> dwgFiles = new List<string>();
            foreach (var library in libraryList)
            {
                if (File.Exists(library))
                {
                    dwgFiles.Add(library);
                }
                else if (Directory.Exists(library))
                {
                    // The "*.dw?" pattern also matches names such as plan.dws, so the filter
                    // narrows the result to .dwg and .dwt, ignoring case: "plan.DWG" is kept and
                    // "plan.dws" is dropped.
                    dwgFiles.AddRange(Directory.EnumerateFiles(library, "*.dw?", SearchOption.TopDirectoryOnly).Where(file => { return file.EndsWith(".dwg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".dwt", StringComparison.OrdinalIgnoreCase); }));
                }
                else
                {
                    Logger.Instance.Log($"{library} does not exist, skipped.");
                }
            }
            return dwgFiles;
        }

        /// <summary>
        /// Returns the drawings to index and, for every drawing whether stale or not, its metadata
        /// folder; the second list is the keep-list CleanCache works from. Each folder is created
        /// on disk as a side effect of looking it up.
        /// </summary>
        private (List<string>, List<string>) ValidateFiles(List<string> dwgFiles)
        {
            List<string> validatedDwgFiles = new List<string>();
            List<string> dwgMetaDataFolders = new List<string>();

            foreach (var dwgFile in dwgFiles)
            {
                var dwgMetaDataFolder = GetDrawingMetadataFolder(dwgFile);
                dwgMetaDataFolders.Add(dwgMetaDataFolder);
                // SkipCheck puts every drawing in the index list without reading any cached
                // checksum.
                if (opts.SkipCheck || !IsMetaDataValid(dwgMetaDataFolder, dwgFile))
                {
                    validatedDwgFiles.Add(dwgFile);
                }
            }
            return (validatedDwgFiles, dwgMetaDataFolders);
        }

        /// <summary>
        /// The cache is valid only when both result.json and encode.cbor exist and result.json's
        /// Header.Checksum string equals the current hash of the drawing. A parse error, a missing
        /// Header or Checksum, or a non-string value lands in the catch and returns false, so the
        /// drawing is reindexed and the run goes on.
        /// </summary>
        private bool IsMetaDataValid(string dwgMetaDataFolder, string dwgFile)
        {
            var resultsJsonFile = Path.Combine(dwgMetaDataFolder, "result.json");
            var blockCache = Path.Combine(dwgMetaDataFolder, "encode.cbor");
            FileInfo resultsJsonFileInfo = new FileInfo(resultsJsonFile);
            FileInfo blockCacheFileInfo = new FileInfo(blockCache);
            if (!resultsJsonFileInfo.Exists || !blockCacheFileInfo.Exists)
            {
                return false;
            }
            try
            {
                using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(resultsJsonFile));
                // GetProperty throws when either property is absent, which the catch turns into
                // "invalid".
                JsonElement cachedChecksum = doc.RootElement.GetProperty("Header").GetProperty("Checksum");
                {
                    var actualChecksum = Utils.SHA1Hash(dwgFile);
                    return (cachedChecksum.GetString() == actualChecksum);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Instance.Log("DEBUG: read JSON error(" + resultsJsonFile + "): " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Local mode places folders under IndexRoot/Version, named by a hash of the path's UTF-8
        /// bytes, so the folder follows the full path rather than the file name. Otherwise the
        /// folder sits beside the drawing: C:\lib\a.dwg with version v1 gives
        /// C:\lib\.blocksMetadata\v1\a.dwg.
        /// </summary>
        private string GetDrawingMetadataFolder(string dwgFile)
        {
            string dwgMetaDataFolder = null;
            if (opts.Local)
            {
                dwgMetaDataFolder = Path.Combine(opts.IndexRoot, opts.Version, Utils.SHA1Hash(Encoding.UTF8.GetBytes(dwgFile)));
            }
            else
            {
                dwgMetaDataFolder = Path.Combine(Path.GetDirectoryName(dwgFile), ".blocksMetadata", opts.Version, Path.GetFileName(dwgFile));
            }
            // Creating the folder here lets callers write into it, and lets CleanCache list its
            // parent, without further checks.
            Directory.CreateDirectory(dwgMetaDataFolder);
            return dwgMetaDataFolder;
        }

        /// <summary>
        /// Groups the keep-folders by parent, lists each parent's subfolders once, removes the
        /// keep-folders by exact string match and recursively deletes whatever is left. Only
        /// parents holding at least one current drawing's folder are scanned, so other versions and
        /// unlisted libraries are untouched. In local mode every drawing shares IndexRoot/Version
        /// as parent, so hashed folders of paths missing from this run's list are removed.
        /// </summary>
        private void CleanCache(List<string> dwgMetaDataFolders)
        {
            Dictionary<string, List<string>> folders = new();
            foreach (var dwgMetaDataFolder in dwgMetaDataFolders)
            {
                var dir = Path.GetDirectoryName(dwgMetaDataFolder);
                if (!folders.ContainsKey(dir))
                    folders[dir] = new(Directory.GetDirectories(dir));
                folders[dir].Remove(dwgMetaDataFolder);
            }
            //delete those unused results
            foreach (var unusedFolders in folders.Values)
            {
                unusedFolders.ForEach((folder) =>
                {
                    Logger.Instance.Log($"Deleting {folder}");
                    // A failed delete is logged and the loop moves on to the remaining folders.
                    try { Directory.Delete(folder, true); } catch (System.Exception ex) { Logger.Instance.Log($"Failed to delete {folder}, {ex.Message}"); }
                });
            }
        }

        /// <summary>
        /// Wait blocks Run until every drawing has been exported and encoded in the chosen mode.
        /// </summary>
        private void IndexFiles(List<string> filesToIndex)
        {
            if (this.config.Mode == ProcessMode.Batch)
                BatchIndex(filesToIndex).Wait();
            else
                PerDrawingProcess(filesToIndex).Wait();
        }

        /// <summary>
        /// A producer exports drawings in order and adds each drawing's representations to the
        /// collection; this method consumes them and sends a batch to the encoder once the running
        /// representation count reaches EncodeBatchSize. The check runs before the next drawing is
        /// added, so a batch can go over the size by one drawing. With size 100 and drawings of 60,
        /// 50 and 30 representations, the count reaches 110 after two drawings. The third flushes
        /// those two, and its 30 go out at the end.
        /// </summary>
        private async Task BatchIndex(List<string> filesToIndex)
        {
            using var next = new BlockingCollection<FileBlockRepresentationData>();
            // The producer runs on the thread pool, so exporting later drawings overlaps with
            // encoding earlier batches.
            Task produceTask = Task.Run(async () =>
            {
                filesToIndex.ForEach((file) =>
                {
                    try
                    {
                        var dwgMetaDataFolder = GetDrawingMetadataFolder(file);
                        // Waiting synchronously keeps exports strictly one at a time, in list
                        // order.
                        ExportBlocks(this.opts.EngineFolder, this.config.DasLocal.Exporter, config.CRXExporter, file, dwgMetaDataFolder, opts.ReportFolder).Wait();
                        var resultsJsonFile = GetResultJsonFile(dwgMetaDataFolder);
                        var representations = GetBlockRepresentations(file, resultsJsonFile);
                        // A drawing whose export or parsing throws is reported and left out of
                        // every batch. ExportBlocks logs its own failures, so a failed export
                        // still adds the drawing, with zero representations when no result.json
                        // exists.
                        next.Add(new()
                        {
                            DrawingPath = file,
                            MetaDataFolder = dwgMetaDataFolder,
                            Representations = representations
                        });
                    }
                    catch (System.Exception ex)
                    {
                        Console.WriteLine($"extract {file} failed ({ex.Message})");
                    }
                });
                // CompleteAdding ends the consumer's enumeration; without it the foreach below
                // would block forever.
                next.CompleteAdding();
            });

            List<FileBlockRepresentationData> fileReprList = new();
            int repNumber = 0;
            foreach (var fileRepr in next.GetConsumingEnumerable())
            {
                if (repNumber >= config.EncodeBatchSize)
                {
                    await BlockEncoder(opts.EngineFolder, config.DasLocal.Encoder, fileReprList, opts.ReportFolder);
                    Logger.Instance.Log("Output: " + string.Join(",", fileReprList.Select((i) => { return i.DrawingPath; }).ToList()));
                    fileReprList.Clear();
                    repNumber = 0;
                }
                fileReprList.Add(fileRepr);
                // A drawing with zero representations joins the batch without raising the count.
                repNumber += fileRepr.Representations.Count;
            }
            // The enumeration has ended, so this flushes the final batch, which may be under the
            // size.
            if (fileReprList.Count > 0)
            {
                await BlockEncoder(opts.EngineFolder, config.DasLocal.Encoder, fileReprList, opts.ReportFolder);
                Logger.Instance.Log("Remain: " + string.Join(",", fileReprList.Select((i) => { return i.DrawingPath; }).ToList()));
            }
            // The producer has already finished adding; awaiting it surfaces any exception raised
            // outside the per-file handler.
            await produceTask;
        }

        /// <summary>
        /// Starts all drawings at once with no limit on concurrency. Within each drawing, export
        /// must finish before encoding, because encoding reads the result.json the export writes. A
        /// failure is printed and does not stop the other drawings.
        /// </summary>
        private async Task PerDrawingProcess(List<string> fileList)
        {
            await Task.WhenAll(fileList.Select(async file =>
            {
                try
                {
                    var dwgMetaDataFolder = GetDrawingMetadataFolder(file);
                    await ExportBlocks(this.opts.EngineFolder, this.config.DasLocal.Exporter, config.CRXExporter, file, dwgMetaDataFolder, opts.ReportFolder);
                    await BlockEncoder(this.opts.EngineFolder, this.config.DasLocal.Encoder, file, dwgMetaDataFolder, opts.ReportFolder);
                    return Task.CompletedTask;
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine($"extract {file} failed ({ex.Message})");
                    return Task.CompletedTask;
                }
            }));
        }

        /// <summary>
        /// Copies a report into reportFolder under its own file name, creating the folder when
        /// needed. Nothing happens when either path is empty or the report is missing. File.Copy
        /// without overwrite throws if that name already exists in the folder.
        /// </summary>
        private static void CopyReportFile(string reportFolder, string reportFile)
        {
            if (!string.IsNullOrEmpty(reportFolder) && !string.IsNullOrEmpty(reportFile) && File.Exists(reportFile))
            {
                if (!Directory.Exists(reportFolder))
                    Directory.CreateDirectory(reportFolder);
                File.Copy(reportFile, Path.Combine(reportFolder, Path.GetFileName(reportFile)));
            }
        }

        // Convert C# Unicode string to normal non-unicode string
        private static string UnicodeToUTF8(string from) { return new string(Encoding.UTF8.GetBytes(from).Select(b => (char)b).ToArray()); }

        /// <summary>
        /// Runs AcCoreConsole on one drawing with the extractor module loaded, driven by a
        /// temporary script that issues EXTRACTBLOCKS with the metadata folder as its argument. The
        /// engine gets at most JobTimeout. Errors are logged, not thrown, and once the writer is
        /// open the finally closes, prints and copies the captured console report.
        /// </summary>
        private static async Task ExportBlocks(string engineFolder, DasLocalConfiguration config, bool bUseCRX, string dwgFile, string dwgMetaDataFolder, string reportFolder)
        {
            string scriptFile = TempFile.Instance.Path(".scr");
            string reportFile = TempFile.Instance.Path(".txt");
            // Although named resultsJsonFile, this holds the folder path with trailing backslashes
            // trimmed, e.g. "...\v1\a.dwg\" becomes "...\v1\a.dwg".
            string resultsJsonFile = dwgMetaDataFolder.TrimEnd('\\');
            TaskCompletionSource<bool> eventHandled = new TaskCompletionSource<bool>();
            // The writer is opened before the try so that the finally can close it; the output
            // handler writes to it from another thread.
            StreamWriter outputStream = new StreamWriter(reportFile, false, Encoding.Latin1);
            try
            {
                using (Process engineProcess = new Process())
                {
                    engineProcess.StartInfo.RedirectStandardOutput = true;
                    // The engine writes its console output as UTF-16, so it is decoded as Unicode
                    // here and re-encoded as UTF-8 bytes, which the Latin1 report writer keeps.
                    engineProcess.StartInfo.StandardOutputEncoding = System.Text.Encoding.Unicode;
                    engineProcess.StartInfo.FileName = Path.Combine(engineFolder, "AcCoreConsole.exe");
                    engineProcess.StartInfo.CreateNoWindow = true;
                    engineProcess.StartInfo.UseShellExecute = false;
                    engineProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    engineProcess.StartInfo.Environment["REALDWG_LOG_ASSERT"] = "0";
                    // The command and its single argument each end in a newline, which the console
                    // reads as Enter.
                    File.WriteAllText(scriptFile, $"_.EXTRACTBLOCKS\n{resultsJsonFile}\n", Encoding.UTF8);
                    Console.WriteLine($"\n{scriptFile}: {File.ReadAllText(scriptFile, Encoding.UTF8)}");
                    // The extractor module path, the drawing and the script are quoted, so paths
                    // that contain spaces stay one argument each.
                    engineProcess.StartInfo.Arguments = $"/noCER /loadmodule \"{engineFolder}\\AcBlockExtractor.crx\" /i \"{dwgFile}\" /readonly /isolate BlockPreviewUser BlockPreviewFolder /s \"{scriptFile}\" ";
                    Console.WriteLine(engineProcess.StartInfo.Arguments);
                    // Exited is raised only when this is set before the process starts.
                    engineProcess.EnableRaisingEvents = true;
                    engineProcess.OutputDataReceived += (object sender, DataReceivedEventArgs e) =>
                    {
                        if (e.Data != null)
                            outputStream.WriteLine(UnicodeToUTF8(e.Data));
                    };

                    // Exited completes the source that the wait below races against the timeout.
                    engineProcess.Exited += (object sender, EventArgs e) => { eventHandled.TrySetResult(true); };
                    engineProcess.Start();
                    // Reading output asynchronously, after Start, keeps the engine from stalling
                    // on a full output pipe.
                    engineProcess.BeginOutputReadLine();
                    // Whichever finishes first wins: process exit or the configured timeout. On
                    // timeout the engine process is killed.
                    await Task.WhenAny(eventHandled.Task, Task.Delay(config.JobTimeout));
                    if (!engineProcess.HasExited)
                        engineProcess.Kill(true);
                    // Exited can come before the last lines of output; WaitForExit also waits for
                    // the end of its output.
                    engineProcess.WaitForExit();
                    // The "Done" line is logged even after a timeout kill; a failed export only
                    // shows up later as a missing or old result.json.
                    Logger.Instance.Log($"ExportBlocks Done: {dwgFile}");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log($"ExportBlocks failed ({ex.Message}): {dwgFile}");
            }
            finally
            {
                outputStream.Close();
                // The report is read only after the writer is closed, so all buffered lines are on
                // disk.
                Console.WriteLine($"\n{reportFile}:{File.ReadAllText(reportFile)}");
                CopyReportFile(reportFolder, reportFile);
            }
        }

        /// <summary>
        /// Builds three parallel lists with one entry per block in input order, each already
        /// wrapped in double quotes as a JSON string for the encoder's template. Only backslashes
        /// in the SVG path are escaped: C:\m\a.svg becomes "C:\\m\\a.svg". Names and IDs go in as
        /// they are. Missing SVG files are logged but still listed.
        /// </summary>
        internal static (List<string>, List<string>, List<string>) GetBlockInfos(string inputFile, List<BlockRepresentationData> blocks)
        {
            List<string> svgInputs = new List<string>();
            List<string> textInputs = new List<string>();
            List<string> blockIds = new List<string>();

            blocks.ForEach(blockRepr =>
            {
                var svg_path = blockRepr.Svg;
                Logger.Instance.Log($"Encode WorkItem: ({File.Exists(svg_path)}){svg_path} ");
                svgInputs.Add("\"" + svg_path.Replace("\\", "\\\\") + "\"");
                textInputs.Add("\"" + blockRepr.BlockName + "\"");
                blockIds.Add("\"" + blockRepr.BlockID(inputFile) + "\"");
            });
            return (svgInputs, textInputs, blockIds);
        }

        /// <summary>
        /// Writes one JSON work file for the whole batch, with one entry per drawing that holds its
        /// encode.cbor output path and its SVG, name and ID lists. It then runs BlockEncoder.exe on
        /// that file with one CPU thread, using the shape and text models and the tokenizer from
        /// the engine's BlockIndexer folder. Timeout, kill and report handling match ExportBlocks.
        /// </summary>
        private static async Task BlockEncoder(string engineFolder, DasLocalConfiguration config, List<FileBlockRepresentationData> fileReprList, string reportFolder)
        {
            // Both templates are filled by text replacement. A one-block entry becomes
            // {"path":"C:\\...\\encode.cbor","shape":["..."],"text":["Door"],"blocks":["..."]}.
            string json_template =
            @"{""outputs"":[$ENTRIES$]}";
            string entry_template =
            @"{""path"":$OUTPUTFILE$,""shape"":[$SVGS$],""text"":[$TEXT$],""blocks"":[$BLOCKIDS$]}";
            List<string> entries = new List<string>();
            foreach (var fileRepr in fileReprList)
            {
                var acadFile = fileRepr.DrawingPath;
                var _ = Path.GetFileName(acadFile);
                var dwgMetaDataFolder = fileRepr.MetaDataFolder;
                var (svgInputs, textInputs, blockIds) = GetBlockInfos(acadFile, fileRepr.Representations);
                var encoderOutput = Path.Combine(dwgMetaDataFolder, "encode.cbor");
                // A drawing with no representations gives empty arrays, e.g. "shape":[].
                var json_data_f = entry_template.Replace("$OUTPUTFILE$", "\"" + encoderOutput.Replace("\\", "\\\\") + "\"").Replace("$SVGS$", string.Join(",", svgInputs) ?? "").Replace("$BLOCKIDS$", string.Join(",", blockIds) ?? "").Replace("$TEXT$", string.Join(",", textInputs) ?? "");
                entries.Add(json_data_f);
            }
            string tempJsonFile = TempFile.Instance.Path(".json");
            string json_data_new = json_template.Replace("$ENTRIES$", string.Join(",", entries));
            Logger.Instance.Log("encode workitem JSON: " + json_data_new);
            File.WriteAllText(tempJsonFile, json_data_new);

            string reportFile = TempFile.Instance.Path(".txt");
            // The default writer encoding is UTF-8, matching how the encoder's output is decoded.
            StreamWriter outputStream = new StreamWriter(reportFile);
            TaskCompletionSource<bool> eventHandled = new TaskCompletionSource<bool>();
            try
            {
                using (Process engineProcess = new Process())
                {
                    engineProcess.StartInfo.RedirectStandardOutput = true;
                    engineProcess.StartInfo.StandardOutputEncoding = Encoding.UTF8;
                    engineProcess.StartInfo.FileName = Path.Combine(engineFolder, "BlockIndexer\\BlockEncoder.exe");
                    engineProcess.StartInfo.CreateNoWindow = true;
                    engineProcess.StartInfo.UseShellExecute = false;
                    engineProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    engineProcess.StartInfo.Arguments = $" /cpuThreads 1 /shapeModelPath \"{engineFolder}\\BlockIndexer\\block_encoder.onnx\" /blockInfoJson \"{tempJsonFile}\" /textModelPath \"{engineFolder}\\BlockIndexer\\text_encoder.onnx\" /tokenizerPath \"{engineFolder}\\BlockIndexer\\tokenizer.json\" /outputJsonPath \"not_used\" ";
                    engineProcess.EnableRaisingEvents = true;
                    engineProcess.OutputDataReceived += (object sender, DataReceivedEventArgs e) =>
                    {
                        if (e.Data != null)
                            outputStream.WriteLine(e.Data);
                    };
                    engineProcess.Exited += (object sender, EventArgs e) => { eventHandled.TrySetResult(true); };
                    engineProcess.Start();

                    engineProcess.BeginOutputReadLine();
                    await Task.WhenAny(eventHandled.Task, Task.Delay(config.JobTimeout));
                    if (!engineProcess.HasExited)
                        engineProcess.Kill(true);
                    // Exited can come before the last lines of output; WaitForExit also waits for
                    // the end of its output.
                    engineProcess.WaitForExit();
                    Logger.Instance.Log($"EncodeBlocks Done: " + string.Join(",", fileReprList.Select((i) => { return i.DrawingPath; }).ToArray()));
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log($"BlockEncoder failed ({ex.Message}): " + string.Join(",", fileReprList.Select((i) => { return i.DrawingPath; }).ToArray()));
            }
            finally
            {
                outputStream.Close();
                Console.WriteLine($"\n{reportFile}:{File.ReadAllText(reportFile)}");
                CopyReportFile(reportFolder, reportFile);
            }
        }

        /// <summary>
        /// Connects to the launched service over a WebSocket, builds one work item from this
        /// drawing's result.json and sends it as a single text message. StartReceivingAsync then
        /// runs until the callback reports every tracked item finished. The dictionary tracks only
        /// this item, so its first success or failedInstructions status closes the connection. No
        /// timeout applies here.
        /// </summary>
        private static async Task BlockEncoder(string engineFolder, DasLocalConfiguration config, string dwgFile, string dwgMetaDataFolder, string reportFolder)
        {
            // Starts or reuses the local service through the launcher and takes its endpoint and
            // key; the third value is discarded.
            var (ep, ApiKey, _) = AcDasLocalLauncher.Instance.Launch(engineFolder, config);
            Uri url = new Uri(ep);
            using ClientWebSocket client = new ClientWebSocket();
            await client.ConnectAsync(url, CancellationToken.None);
            Dictionary<string, WorkItem> encodeBlockWorkItems = new Dictionary<string, WorkItem>();

            var resultJsonFile = GetResultJsonFile(dwgMetaDataFolder);
            var representations = GetBlockRepresentations(dwgFile, resultJsonFile);
            var blockItem = CreateDrawingEncodeWorkItem(dwgFile, representations, ApiKey, dwgMetaDataFolder);
            encodeBlockWorkItems[blockItem.ConversationId] = blockItem;
            string payload = blockItem.Payload();
            Logger.Instance.Log(payload);
            var buffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(payload));
            await client.SendAsync(buffer, WebSocketMessageType.Text, true, CancellationToken.None);

            await StartReceivingAsync(client, (conversationId, status, reportFile) =>
            {

                // A conversation id this connection never sent throws here, and the exception
                // reaches the per-drawing handler in PerDrawingProcess.
                var bi = encodeBlockWorkItems[conversationId];

                if (bi != null)
                    bi.Status = status;

                // A pending status carries an empty report path, so this copy does nothing for it.
                CopyReportFile(reportFolder, reportFile);

                // Returning true tells the receiver to close; a cancelled item also counts as
                // finished, because it maps to eFailedInstructions.
                return encodeBlockWorkItems.Values.All(i => { return i.Status == WorkItemStatus.eSuccess || i.Status == WorkItemStatus.eFailedInstructions; });
            });

            Logger.Instance.Log($"EncodeBlocks Done: {dwgFile}");
        }

        /// <summary>
        /// The exporter writes result.json into the metadata folder, and both encoding paths read
        /// it from the name given here.
        /// </summary>
        private static string GetResultJsonFile(string dwgMetaDataFolder)
        {
            return Path.Combine(dwgMetaDataFolder, "result.json");
        }

        /// <summary>
        /// Turns JSON text into nested Dictionary&lt;string, object&gt;, List&lt;object&gt; and
        /// plain scalars, so callers can use ordinary casts. The root must be a JSON object, or
        /// AsObject throws.
        /// </summary>
        private static IDictionary<string, object> Deserialize(string data)
        {
            // Overload resolution picks the JsonObject version for this call.
            return DeserializeData(JsonNode.Parse(data).AsObject());
        }

        /// <summary>
        /// Replaces values in place: objects become dictionaries, arrays become lists and other
        /// nodes become scalars. Keys are copied to an array first, because assigning while
        /// enumerating Keys would throw. A JSON null value is none of these node types and stays
        /// null.
        /// </summary>
        private static IDictionary<string, object> DeserializeData(Dictionary<string, object> data)
        {
            foreach (var key in data.Keys.ToArray())
            {
                object val = data[key];
                if (val is JsonObject)
                {
                    data[key] = DeserializeData((JsonObject)val);
                }
                else if (val is JsonArray)
                {
                    data[key] = DeserializeData((JsonArray)val);
                }
                else if (val is JsonNode)
                {
                    data[key] = DeserializeData((JsonNode)val);
                }
            }
            return data;
        }

        /// <summary>
        /// The result's runtime type is Dictionary&lt;string, object&gt;, which the "as
        /// Dictionary&lt;string, object&gt;" casts in GetBlockRepresentations rely on.
        /// </summary>
        private static IDictionary<string, object> DeserializeData(JsonObject data)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            var itor = data.GetEnumerator();
            while (itor.MoveNext())
                dict.Add(itor.Current.Key, itor.Current.Value);
            return DeserializeData(dict);
        }

        /// <summary>
        /// Copies the elements into a List&lt;object&gt; and converts each one by the same rules as
        /// dictionary values; the IList&lt;object&gt; casts on tags and params depend on this type.
        /// </summary>
        private static IList<object> DeserializeData(JsonArray data)
        {
            List<object> lis = new List<object>();
            var itor = data.GetEnumerator();
            while (itor.MoveNext())
                lis.Add(itor.Current);
            for (int i = 0; i < lis.Count; i++)
            {
                object val = lis[i];
                if (val is JsonObject)
                {
                    lis[i] = DeserializeData((JsonObject)val);
                }
                else if (val is JsonArray)
                {
                    lis[i] = DeserializeData((JsonArray)val);
                }
                else if (val is JsonNode)
                {
                    lis[i] = DeserializeData((JsonNode)val);
                }
            }
            return lis;
        }

        /// <summary>
        /// Strings and booleans map directly. A number is tried as int, and the exception falls
        /// back to double: 42 becomes int 42, while 3.5 and 3000000000 become doubles. Null and
        /// unknown kinds give null.
        /// </summary>
        private static object DeserializeData(JsonNode val)
        {
            JsonValueKind type = val.GetValueKind();
            switch (type)
            {
                case JsonValueKind.String:
                    return val.GetValue<string>();
                case JsonValueKind.Number:
                    try { return val.GetValue<int>(); } catch (Exception) { }
                    return val.GetValue<double>();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                case JsonValueKind.Null:
                    return null;
                case JsonValueKind.Undefined:
                default:
                    return null;
            }
        }

        /// <summary>
        /// From the per-drawing encoder, the output directory passed here is the drawing's metadata
        /// folder.
        /// </summary>
        private static BlockEncode_WorkItem CreateDrawingEncodeWorkItem(string dwgFileName, List<BlockRepresentationData> representations, string apiKey, string outputDir)
        {
            return new BlockEncode_WorkItem(apiKey, dwgFileName, representations, outputDir);
        }

        /// <summary>
        /// The batch form passes null as the output directory.
        /// </summary>
        private static BlockEncode_WorkItem CreateDrawingEncodeWorkItem(List<FileBlockRepresentationData> fileRepresentations, string apiKey)
        {
            return new BlockEncode_WorkItem(apiKey, fileRepresentations, null);
        }

        /// <summary>
        /// Reads one block entry from result.json: its handle, tags and represents map, adding one
        /// representation per represents entry. A key starting with '*' takes the block's own
        /// handle, so key "*" under handle "1A" gives "1A", while key "2F" stays "2F". SVG paths
        /// are taken relative to the metadata folder and made absolute. A missing handle, tags or
        /// represents key throws, since the dictionary indexer requires the key.
        /// </summary>
        private static void GetBlockRepresentationsFromBlock(string folderPath, string blockName, Dictionary<string, object> blockValue, Dictionary<string, BlockRepresentationData> blocks)
        {
            // A handle that is not a JSON string gives null here.
            var handle = blockValue["handle"] as string;
            // The array converter yields lists of objects, so the strings are copied out of them.
            var tags = (blockValue["tags"] as IList<object>)?.Cast<string>().ToList();
            var represents = blockValue["represents"] as Dictionary<string, object>;
            foreach (var represent in represents)
            {
                var rep_handle = represent.Key.StartsWith('*') ? handle : represent.Key;
                var rep_value = represent.Value as Dictionary<string, object>;
                // Entries are keyed by handle across all blocks and the header, so a later entry
                // with the same handle replaces an earlier one.
                blocks[rep_handle] = new BlockRepresentationData
                {
                    BlockName = blockName,
                    Code = rep_value["code"] as string,
                    Handle = rep_handle,
                    Tags = tags,
                    Params = (rep_value["params"] as IList<object>)?.Cast<string>().ToList(),
                    Svg = Path.GetFullPath(Path.Join(folderPath, rep_value["svg"] as string))
                };
            }
        }

        /// <summary>
        /// Returns no representations when result.json is absent. Otherwise it reads every entry
        /// under Blocks, then the Header entry, and sorts the results by handle with the default
        /// string comparer, so "1A" comes before "2". The Blocks key must exist, but a JSON null
        /// there counts as no blocks.
        /// </summary>
        private static List<BlockRepresentationData> GetBlockRepresentations(string dwgFilePath, string resultJsonFile)
        {
            var blockReprs = new Dictionary<string, BlockRepresentationData>();
            if (!File.Exists(resultJsonFile))
            {
                return blockReprs.Values.ToList();
            }
            var resultJson = Deserialize(File.ReadAllText(resultJsonFile));
            var blocks = resultJson["Blocks"] == null ? new Dictionary<string, object>() : resultJson["Blocks"] as Dictionary<string, object>;
            var header = resultJson["Header"] as Dictionary<string, object>;
            var folderPath = Path.GetDirectoryName(resultJsonFile);

            foreach (var val in blocks)
            {
                GetBlockRepresentationsFromBlock(folderPath, val.Key, val.Value as Dictionary<string, object>, blockReprs);
            }
            // The header is read as a block named after the drawing's file name, e.g. "a.dwg".
            GetBlockRepresentationsFromBlock(folderPath, Path.GetFileName(dwgFilePath) ?? "", header, blockReprs);
            return blockReprs.Values.OrderBy(repr => repr.Handle).ToList();
        }

        /// <summary>
        /// Loops until the socket has a close status. Each pass reads one whole message across
        /// fragments, logs it and extracts fields with regular expressions, which need the exact
        /// key order shown in the patterns. Statuses map to WorkItemStatus, and any unrecognised
        /// status counts as eFailedInstructions. When the callback returns true the client starts a
        /// normal close, and the loop ends once CloseStatus is set.
        /// </summary>
        private static async Task StartReceivingAsync(ClientWebSocket client, Func<string, WorkItemStatus, string, bool> updater)
        {
            while (!client.CloseStatus.HasValue)
            {
                // Receive bytes from websocket. 
                String received_msg = null;
                // A single 8 KB buffer is reused for every fragment. One decoder reads them all, so
                // a multi-byte UTF-8 character split across fragments carries over to the next.
                var buffer = new byte[8192];
                var decoder = Encoding.UTF8.GetDecoder();
                var chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
                var array_buffer = new ArraySegment<byte>(buffer);
                // A Close frame sets CloseStatus, so the loop exits at its next check.
                var msg = await client.ReceiveAsync(array_buffer, CancellationToken.None);

                if (msg.MessageType != WebSocketMessageType.Close)
                {
                    if (msg.MessageType == WebSocketMessageType.Text)
                    {
                        // received_msg starts null, and concatenation treats null as empty. Binary
                        // fragments are read and dropped.
                        received_msg += new string(chars, 0, decoder.GetChars(buffer, 0, msg.Count, chars, 0, msg.EndOfMessage));
                    }

                    while (!msg.EndOfMessage)
                    {
                        msg = await client.ReceiveAsync(array_buffer, CancellationToken.None);
                        if (msg.MessageType == WebSocketMessageType.Text)
                        {
                            received_msg += new string(chars, 0, decoder.GetChars(buffer, 0, msg.Count, chars, 0, msg.EndOfMessage));
                        }
                    }

                    Logger.Instance.Log(received_msg);

                    //get response info
                    var partial_Pattern = "{\"conversationId\":\"(?<conversationId>.+)\",\"action\":\"OutputFileReady\",\"data\":{\"url\":\"(?<PartialResultsOutputFile>.+)\",\"id\":\"(?<jobId>.+)\",\"name\":\"(?<PartialResultsName>.+)\"}.*}";
                    Match match = Regex.Match(received_msg, partial_Pattern, RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        string responseId = match.Groups["conversationId"].Value;
                        string partialResults = match.Groups["PartialResultsOutputFile"].Value;
                        string partialResultsName = match.Groups["PartialResultsName"].Value;
                    }
                    // Matches status messages such as
                    // {"conversationId":"c1","action":"Status","data":{"status":"success","reportUrl":...}},
                    // giving conversationId "c1" and statusResult "success".
                    var result_Pattern = "{\"conversationId\":\"(?<conversationId>.+)\",\"action\":\"Status\",\"data\":{\"status\":\"(?<statusResult>\\w+)\",\".*}";
                    match = Regex.Match(received_msg, result_Pattern, RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        string conversationId = match.Groups["conversationId"].Value;
                        string statusResult = match.Groups["statusResult"].Value;

                        string reportFile = "";
                        // Only final statuses carry a report location; for any other status the
                        // path stays empty.
                        if (statusResult == "success" || statusResult == "failedInstructions")
                        {
                            var reportUrl_Pattern = ".*,\"reportUrl\":\"(?<reportUrl>.+)\",.*";
                            reportFile = Regex.Match(received_msg, reportUrl_Pattern, RegexOptions.IgnoreCase).Groups["reportUrl"].Value;
                        }
                        // The default covers any status not listed below.
                        WorkItemStatus dasStatus = WorkItemStatus.eFailedInstructions;
                        if (statusResult == "pending")
                        {
                            dasStatus = WorkItemStatus.ePending;
                        }
                        else if (statusResult == "success")
                        {
                            dasStatus = WorkItemStatus.eSuccess;
                        }
                        else if (statusResult == "failedInstructions" || statusResult == "cancelled")
                        {
                            dasStatus = WorkItemStatus.eFailedInstructions;
                            if (statusResult == "failedInstructions")
                            {
                                // The report of a failed item is printed; an empty or unreadable
                                // location is ignored.
                                try { var log = File.ReadAllText(Path.GetFullPath(reportFile)); Console.WriteLine($"failed workitem: {log}"); } catch (Exception) { }
                            }
                        }
                        // The callback records the status and copies the report, and returns true
                        // when no tracked item is still pending.
                        if (updater(conversationId, dasStatus, reportFile))
                        {
                            // no more works to do, close the connection
                            await client.CloseAsync(WebSocketCloseStatus.NormalClosure, "completed", CancellationToken.None);
                        }
                    }
                }
            }
        }
    }
}
