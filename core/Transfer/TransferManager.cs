/*
 * Runs the transfer queue as a single shared instance. StartProcess marks the run active, and Pump
 * starts waiting items on pool threads, up to TransferMaxNum at a time, each with its own
 * cancellation source held in _running. Each task goes through Run, then RunWithRetry, then
 * RunOnce. RunOnce connects fresh clients and either expands a folder into child items queued
 * right after it, or moves one file. Finish then files the item under successful, failed or
 * skipped, or sets it back to waiting, and calls Pump again to fill the slot or end the run. Every
 * list change goes through Change, which runs on the captured UI context under _lock; the byte
 * counters are updated with Interlocked.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FTPRushCore.Models;
using FTPRushCore.Protocol;
using FTPRushCore.Protocol.FTP;
using FTPRushCore.Settings;
using FTPRushCore.ViewModels;
using Newtonsoft.Json;

namespace FTPRushCore.Transfer
{
    /// <summary>
    /// The transfer queue and its runs. The four lists are bound to grids, so they change on the
    /// thread that created the manager (through its SynchronizationContext, directly when it has
    /// none); transfers run on pool threads, each with its own clients.
    /// </summary>
    public class TransferManager : INotifyPropertyChanged
    {
        private static TransferManager _instance;

        /// <summary>
        /// Captured when the instance is built, so the thread of the first Instance call decides
        /// where the lists change. When that thread has no context, it is null and changes run
        /// directly.
        /// </summary>
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private readonly object _lock = new object();
        private readonly ObservableCollection<TransferItem> _queue = new ObservableCollection<TransferItem>();
        private readonly ObservableCollection<TransferItem> _successful = new ObservableCollection<TransferItem>();
        private readonly ObservableCollection<TransferItem> _failed = new ObservableCollection<TransferItem>();
        private readonly ObservableCollection<TransferItem> _skipped = new ObservableCollection<TransferItem>();
        /// <summary>
        /// Items that have a task, each with the source that stops it. Pump bounds the count, and
        /// only Finish removes an entry.
        /// </summary>
        private readonly Dictionary<TransferItem, CancellationTokenSource> _running = new Dictionary<TransferItem, CancellationTokenSource>();
        /// <summary>
        /// The answers given with Always during this run, by direction.
        /// </summary>
        private readonly ConcurrentDictionary<TransferDirection, TargetExist> _always = new ConcurrentDictionary<TransferDirection, TargetExist>();
        /// <summary>
        /// Lets only one question about an existing target reach the front end at a time. A
        /// transfer that waits here can then take up an Always answer given while it waited.
        /// </summary>
        private readonly SemaphoreSlim _askLock = new SemaphoreSlim(1);
        /// <summary>
        /// One clock serves both the speed refresh, in seconds, and the throttle, in ticks.
        /// </summary>
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        // Indexed by TransferDirection.
        private readonly long[] _bytes = new long[3];
        /// <summary>
        /// Files finished per direction; Finish adds to it and never counts folder items.
        /// </summary>
        private readonly long[] _files = new long[3];
        /// <summary>
        /// The byte counts at the last RefreshSpeed, from which the next speeds are measured.
        /// </summary>
        private readonly long[] _lastBytes = new long[3];
        private readonly double[] _speeds = new double[3];
        /// <summary>
        /// Per direction, the clock tick by which all bytes read so far may have been read under
        /// the limit. It is shared by every transfer in that direction, so the limit applies to
        /// their total.
        /// </summary>
        private readonly long[] _nextRead = new long[3];
        private double _lastRefresh;
        /// <summary>
        /// The last HasQueueItem that was reported, so the event fires only when the queue goes
        /// from empty to non-empty or back.
        /// </summary>
        private bool _hasQueueItem;
        /// <summary>
        /// Setting means the rules decide until the front end sets a fixed action.
        /// </summary>
        private TargetExist _serverToLocalAction = TargetExist.Setting;
        private TargetExist _localToServerAction = TargetExist.Setting;
        private TargetExist _serverToServerAction = TargetExist.Setting;

        public static TransferManager Instance()
        {
            return LazyInitializer.EnsureInitialized(ref _instance, () => new TransferManager());
        }

        private TransferManager()
        {
            _queue.CollectionChanged += (s, e) =>
            {
                if (_hasQueueItem == HasQueueItem)
                    return;
                _hasQueueItem = HasQueueItem;
                OnPropertyChanged(nameof(HasQueueItem));
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public TargetExist ServerToLocalAction
        {
            get { return _serverToLocalAction; }
            set { _serverToLocalAction = value; OnPropertyChanged(nameof(ServerToLocalAction)); }
        }

        public TargetExist LocalToServerAction
        {
            get { return _localToServerAction; }
            set { _localToServerAction = value; OnPropertyChanged(nameof(LocalToServerAction)); }
        }

        public TargetExist ServerToServerAction
        {
            get { return _serverToServerAction; }
            set { _serverToServerAction = value; OnPropertyChanged(nameof(ServerToServerAction)); }
        }

        /// <summary>
        /// True from StartProcess until StopProcess or until the queue has nothing left to run.
        /// </summary>
        public bool IsActive { get; private set; }

        public bool HasQueueItem => _queue.Count > 0;

        // Server_Local_* count local to server transfers, Local_Server_* server to local.
        public long Server_Local_Size => Interlocked.Read(ref _bytes[(int)TransferDirection.LocalToServer]);
        public long Server_Local_File => _files[(int)TransferDirection.LocalToServer];
        public double Server_Local_Speed => _speeds[(int)TransferDirection.LocalToServer];
        public long Local_Server_Size => Interlocked.Read(ref _bytes[(int)TransferDirection.ServerToLocal]);
        public long Local_Server_File => _files[(int)TransferDirection.ServerToLocal];
        public double Local_Server_Speed => _speeds[(int)TransferDirection.ServerToLocal];
        public long Server_Server_Size => Interlocked.Read(ref _bytes[(int)TransferDirection.ServerToServer]);
        public long Server_Server_File => _files[(int)TransferDirection.ServerToServer];
        public double Server_Server_Speed => _speeds[(int)TransferDirection.ServerToServer];

        /// <summary>
        /// Sets the speeds from the bytes moved since the last call.
        /// </summary>
        public void RefreshSpeed()
        {
            double now = _clock.Elapsed.TotalSeconds;
            double span = now - _lastRefresh;
            if (span <= 0)
                return;
            // Example: 3,000,000 more bytes over 1.5 s gives 2,000,000 bytes per second. A direct
            // FXP adds its whole size at once, so it shows up in a single refresh.
            for (int i = 0; i < 3; i++)
            {
                long bytes = Interlocked.Read(ref _bytes[i]);
                _speeds[i] = (bytes - _lastBytes[i]) / span;
                _lastBytes[i] = bytes;
            }
            _lastRefresh = now;
        }

        public int GetActiveTransfer()
        {
            lock (_lock)
                return _running.Count;
        }

        public void StartProcess()
        {
            // The order matters: Pump returns at once while the run is not active.
            SetActive(true);
            Pump();
        }

        /// <summary>
        /// Stops the running transfers; their items wait in the queue for the next start.
        /// </summary>
        public void StopProcess()
        {
            // Marking inactive first keeps the Pump calls from the cancelled tasks' Finish from
            // starting anything. Cancelled runs end in Wait and stay queued, and the Always
            // answers are cleared.
            SetActive(false);
            lock (_lock)
            {
                foreach (var cts in _running.Values)
                    cts.Cancel();
            }
        }

        public ObservableCollection<TransferItem> GetQueueItems() => _queue;
        public ObservableCollection<TransferItem> GetSuccessfulItems() => _successful;
        public ObservableCollection<TransferItem> GetFailedItems() => _failed;
        public ObservableCollection<TransferItem> GetSkippedItems() => _skipped;

        /// <summary>
        /// Queues the item and starts the queue.
        /// </summary>
        public void AddItem(TransferItem item)
        {
            AddItem(item, true);
        }

        internal void AddItem(TransferItem item, bool start)
        {
            Change(() => _queue.Add(item));
            if (start)
                StartProcess();
        }

        public void StopAndRemoveItemRange(List<TransferItem> items)
        {
            Change(() =>
            {
                foreach (var item in items)
                {
                    // A cancelled item is no longer queued when its Finish comes, so that Finish
                    // only resets it and it lands in no list.
                    if (_running.TryGetValue(item, out var cts))
                        cts.Cancel();
                    _queue.Remove(item);
                }
            });
        }

        public void StopAndRemoveAll()
        {
            Change(() =>
            {
                foreach (var cts in _running.Values)
                    cts.Cancel();
                _queue.Clear();
            });
        }

        /// <summary>
        /// Writes the queued items, servers included, as JSON.
        /// </summary>
        public void SaveQueue(string fileName)
        {
            Save(fileName, _queue);
        }

        /// <summary>
        /// Replaces the queue with the items of a file written by SaveQueue or ExportFailedQueue.
        /// </summary>
        public void LoadQueue(string fileName)
        {
            try
            {
                // JsonConvert gives null for a file whose text is the JSON null.
                var items = JsonConvert.DeserializeObject<List<TransferItem>>(File.ReadAllText(fileName));
                if (items == null)
                    throw new InvalidDataException(fileName + ": not a queue");
                // Running items are only cancelled here; their Finish calls arrive later and put
                // nothing back in the queue.
                StopAndRemoveAll();
                foreach (var item in items)
                {
                    // Pump starts only Wait items, so items saved while running or after failing
                    // must be reset first.
                    item.TransferState = TransferState.Wait;
                    // Without starting, so that Pump runs once after the whole file is queued;
                    // nothing starts unless the run is active.
                    AddItem(item, false);
                }
                Pump();
            }
            catch (Exception ex)
            {
                Rush.Log(LogFrom.Transfer, LogLevel.Warning, ex.Message);
            }
        }

        public void RemoveFailedItemRange(List<TransferItem> items)
        {
            Change(() => items.ForEach(i => _failed.Remove(i)));
        }

        /// <summary>
        /// Puts failed items back in the queue; a running queue takes them up.
        /// </summary>
        public void ResetFailedItemRange(List<TransferItem> items)
        {
            Change(() =>
            {
                foreach (var item in items)
                {
                    // Items not in the failed list are skipped, so none is queued twice.
                    if (!_failed.Remove(item))
                        continue;
                    item.SetError(null);
                    item.SetProgress(0, 0);
                    item.TransferState = TransferState.Wait;
                    _queue.Add(item);
                }
            });
            Pump();
        }

        public void ResetAllFaildItem()
        {
            // The list is copied first, because the range call removes from _failed while it walks
            // its argument.
            ResetFailedItemRange(_failed.ToList());
        }

        public void RemoveAllFailedItem()
        {
            Change(() => _failed.Clear());
        }

        /// <summary>
        /// Writes the failed items in the queue file's form, their errors included.
        /// </summary>
        public void ExportFailedQueue(string fileName)
        {
            Save(fileName, _failed);
        }

        private static void Save(string fileName, IEnumerable<TransferItem> items)
        {
            try
            {
                File.WriteAllText(fileName, JsonConvert.SerializeObject(items.ToList(), Formatting.Indented));
            }
            catch (Exception ex)
            {
                Rush.Log(LogFrom.Transfer, LogLevel.Warning, ex.Message);
            }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private T OnUiThread<T>(Func<T> func)
        {
            if (_context == null || SynchronizationContext.Current == _context)
                return func();
            T result = default(T);
            // Send blocks the pool thread until the UI thread has run func, so the result is ready
            // on return.
            _context.Send(_ => result = func(), null);
            return result;
        }

        private void Change(Action action)
        {
            OnUiThread(() =>
            {
                // The lock is still needed: pool threads read _running and _queue in Pump and
                // GetActiveTransfer.
                lock (_lock)
                    action();
                return true;
            });
        }

        private void SetActive(bool active)
        {
            lock (_lock)
            {
                // Leaving when nothing changes keeps the event from firing twice. Stopping clears
                // the Always answers, so the next run asks again.
                if (IsActive == active)
                    return;
                IsActive = active;
                if (!active)
                    _always.Clear();
            }
            // The notification is raised outside the lock, on the UI context.
            OnUiThread(() =>
            {
                OnPropertyChanged(nameof(IsActive));
                return true;
            });
        }

        /// <summary>
        /// Starts waiting items up to TransferMaxNum; ends the run when nothing is left.
        /// </summary>
        private void Pump()
        {
            var started = new List<KeyValuePair<TransferItem, CancellationTokenSource>>();
            lock (_lock)
            {
                if (!IsActive)
                    return;
                foreach (var item in _queue)
                {
                    // At least one slot, even when TransferMaxNum is 0 or negative. With
                    // TransferMaxNum 2 and one item running, one more starts.
                    if (_running.Count >= Math.Max(1, Options.Setting.TransferMaxNum))
                        break;
                    // Running, Calc and ended items are left alone, as are those that already have
                    // a task.
                    if (item.TransferState != TransferState.Wait || _running.ContainsKey(item))
                        continue;
                    var cts = new CancellationTokenSource();
                    _running[item] = cts;
                    started.Add(new KeyValuePair<TransferItem, CancellationTokenSource>(item, cts));
                }
                // An empty _running means nothing runs and nothing could start, so the run ends;
                // while other items run, it stays active.
                if (_running.Count == 0)
                    started = null;
            }
            if (started == null)
                SetActive(false);
            else
                started.ForEach(s => Task.Run(() => Run(s.Key, s.Value.Token)));
        }

        private async Task Run(TransferItem item, CancellationToken token)
        {
            item.TransferState = TransferState.Running;
            TransferState end;
            try
            {
                end = await RunWithRetry(item, token);
            }
            catch (Exception ex) when (!token.IsCancellationRequested)
            {
                // A failure while not stopped marks the item Failed and keeps the error on it.
                Rush.Log(LogFrom.Transfer, LogLevel.Error, item.SourceName + ": " + ex.Message);
                item.SetError(ex.Message);
                end = TransferState.Failed;
            }
            catch (Exception)
            {
                // Any exception after a stop, cancellation included, sends the item back to Wait,
                // so it stays queued.
                end = TransferState.Wait;
            }
            Finish(item, end);
        }

        private async Task<TransferState> RunWithRetry(TransferItem item, CancellationToken token)
        {
            // ConnectionRetryNum 3 gives four tries, ConnectionDelay seconds apart. The last
            // exception reaches Run, and the delay ends early on a stop.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return await RunOnce(item, token);
                }
                catch (Exception ex) when (attempt < Options.Setting.ConnectionRetryNum && !token.IsCancellationRequested)
                {
                    Rush.Log(LogFrom.Transfer, LogLevel.Warning, item.SourceName + ": " + ex.Message);
                    await Task.Delay(TimeSpan.FromSeconds(Options.Setting.ConnectionDelay), token);
                }
            }
        }

        private async Task<TransferState> RunOnce(TransferItem item, CancellationToken token)
        {
            // A filtered item is skipped before any connection is made.
            if (IsFiltered(item))
                return TransferState.Skipped;
            // Each try gets new clients; the finally logs both out even on failure.
            var source = ProtocolHelper.CreateClient(item.SourceServer);
            var target = ProtocolHelper.CreateClient(item.TargetServer);
            try
            {
                await source.Connect(token);
                await target.Connect(token);
                return item.IsDir ? await Expand(item, source, target, token) : await TransferFile(item, source, target, token);
            }
            finally
            {
                await Close(source);
                await Close(target);
            }
        }

        private static async Task Close(IClient client)
        {
            try
            {
                await client.Disconnect();
            }
            catch (Exception ex)
            {
                // The transfer's own outcome stands; a failed logout only gets logged.
                Rush.Log(LogFrom.Transfer, LogLevel.Warning, ex.Message);
            }
        }

        /// <summary>
        /// Creates the target folder and queues the folder's entries right after it.
        /// </summary>
        private async Task<TransferState> Expand(TransferItem item, IClient source, IClient target, CancellationToken token)
        {
            // Calc is shown while the folder is listed.
            item.TransferState = TransferState.Calc;
            var entries = await source.ListDir(Rush.FormatDir(item.SourceName), token);
            // The target folder is created only when GetInfo finds nothing there.
            if (await target.GetInfo(item.TargetName, token) == null)
                await target.CreateDir(item.TargetName, token);
            // Ordering by Dir puts files before subfolders, and OrderBy is stable, so each group
            // keeps the listing's order. The children of an UPLOAD_DIR are upload items; any other
            // folder gets download items. Folders get Size 0.
            var children = entries.OrderBy(e => e.Dir).Select(e => new TransferItem
            {
                SourceServer = item.SourceServer,
                TargetServer = item.TargetServer,
                SourceName = Rush.FormatDir(item.SourceName) + e.Name,
                TargetName = Rush.FormatDir(item.TargetName) + e.Name,
                TransferType = item.TransferType == TransferType.UPLOAD_DIR
                    ? (e.Dir ? TransferType.UPLOAD_DIR : TransferType.UPLOAD_FILE)
                    : (e.Dir ? TransferType.DOWNLOAD_DIR : TransferType.DOWNLOAD_FILE),
                Size = e.Dir ? 0 : e.Size
            }).ToList();
            // A stop before this point adds no children.
            token.ThrowIfCancellationRequested();
            Change(() =>
            {
                int index = _queue.IndexOf(item);
                if (index >= 0)
                    children.ForEach(c => _queue.Insert(++index, c));
            });
            return TransferState.Finished;
        }

        private async Task<TransferState> TransferFile(TransferItem item, IClient source, IClient target, CancellationToken token)
        {
            var info = await source.GetInfo(item.SourceName, token) ?? throw new FileNotFoundException(item.SourceName);
            // The source's size at transfer time replaces the queued size.
            item.Size = info.Size;
            long offset = 0;
            RushFileInfo existing;
            // A loop, because a renamed target may exist too, and each pass asks again.
            while ((existing = await target.GetInfo(item.TargetName, token)) != null)
            {
                var action = await GetAction(item, info, existing, target.CanAppend, token);
                if (action == TargetExist.Rename)
                {
                    var gui = Rush.GuiHelper;
                    var name = gui == null ? null : OnUiThread(() => gui.GetNewFileName(item.TargetName));
                    // With no front end or no name given, the item is skipped.
                    if (string.IsNullOrEmpty(name))
                        return TransferState.Skipped;
                    item.TargetName = ParentDir(item.TargetName) + name;
                    continue;
                }
                // Resume on a target of equal size counts as already done.
                if (action == TargetExist.Skip || (action == TargetExist.Resume && existing.Size == info.Size))
                    return TransferState.Skipped;
                // Resume sets an offset only when the target is smaller and can be appended to: a
                // 1000-byte source with a 400-byte target reads from 400 and counts 600. Every
                // other case leaves the loop with offset 0 and writes the whole file.
                if (action == TargetExist.Resume && existing.Size < info.Size && target.CanAppend)
                    offset = existing.Size;
                break;
            }

            var direction = item.GetTransferType();
            if (Options.Setting.DirectFXP && source is FTPService from && target is FTPService to)
            {
                // A direct FXP runs only when both sides are FTP clients. The bytes are counted in
                // one step when it ends, with no progress during the copy and no speed limit.
                await from.FXP(item.SourceName, to, item.TargetName, offset, token);
                Interlocked.Add(ref _bytes[(int)direction], info.Size - offset);
                item.SetProgress(info.Size, 0);
            }
            else
            {
                // The default is clamped to the minimum and then the maximum: 256 within 32 to
                // 4096 stays 256 KB. When the minimum is above the maximum, the maximum wins.
                var buffer = Math.Min(Math.Max(Options.Setting.DefaultTransferBuffer, Options.Setting.MinimumTransferBuffer), Options.Setting.MaxTransferBuffer);
                using (var stream = await source.OpenRead(item.SourceName, offset, token))
                using (var progress = new ProgressStream(new BufferedStream(stream, Math.Max(1, buffer) * 1024), item, offset, n => OnRead(direction, n)))
                {
                    await target.Upload(progress, item.TargetName, offset, token);
                }
            }
            if (Options.Setting.PreserveTimeStamps)
                await target.SetModified(item.TargetName, info.Modified, token);
            return TransferState.Finished;
        }

        /// <summary>
        /// Counts the bytes and holds the reader back to the direction's speed limit (KB/s).
        /// </summary>
        private void OnRead(TransferDirection direction, int bytes)
        {
            int i = (int)direction;
            Interlocked.Add(ref _bytes[i], bytes);
            var setting = Options.Setting;
            int limit = direction == TransferDirection.LocalToServer ? setting.LocalToServerSpeedLimit
                : direction == TransferDirection.ServerToLocal ? setting.ServerToLocalSpeedLimit : setting.ServerToServerSpeedLimit;
            if (limit <= 0)
                return;
            long wait;
            // The lock is needed because concurrent transfers share _nextRead.
            lock (_nextRead)
            {
                long now = _clock.ElapsedTicks;
                // Each read pushes the next allowed tick on by the time its bytes take at the
                // limit. Math.Max keeps idle time from banking credit. At a limit of 100 KB/s, a
                // read of 51200 bytes adds half a second; when _nextRead was behind now, the wait
                // is that half second.
                _nextRead[i] = Math.Max(_nextRead[i], now) + bytes * Stopwatch.Frequency / (limit * 1024L);
                wait = _nextRead[i] - now;
            }
            if (wait > 0)
                Thread.Sleep(TimeSpan.FromSeconds((double)wait / Stopwatch.Frequency));
        }

        /// <summary>
        /// The direction's action; Setting follows the site's rules or the global ones by the
        /// sizes, Ask asks the front end.
        /// </summary>
        private async Task<TargetExist> GetAction(TransferItem item, RushFileInfo source, RushFileInfo target, bool canAppend, CancellationToken token)
        {
            var direction = item.GetTransferType();
            var action = direction == TransferDirection.ServerToLocal ? ServerToLocalAction
                : direction == TransferDirection.LocalToServer ? LocalToServerAction : ServerToServerAction;
            if (action == TargetExist.Setting)
            {
                // The server side decides: the source for downloads, the target otherwise. A site
                // that overrides the global rules uses its own.
                var site = direction == TransferDirection.ServerToLocal ? item.SourceServer : item.TargetServer;
                var rules = site.OverwriteGlobalFileExistRules ? site.TargetExistRules : Options.Setting.TargetExistRules;
                var position = direction == TransferDirection.ServerToLocal ? TargetPosition.ServerToLocal
                    : direction == TransferDirection.LocalToServer ? TargetPosition.LocalToServer : TargetPosition.ServerToServer;
                var rule = rules[(int)position];
                // A 500-byte target against an 800-byte source picks TargetIsSmaller.
                action = target.Size < source.Size ? rule.TargetIsSmaller : target.Size == source.Size ? rule.TargetIsSame : rule.TargetIsLarger;
            }
            if (action == TargetExist.OverwriteIfNotLarger)
                action = target.Size > source.Size ? TargetExist.Skip : TargetExist.Overwrite;
            if (action != TargetExist.Ask)
                return action;

            await _askLock.WaitAsync(token);
            try
            {
                // Checked after taking the lock, so a waiter uses an answer given while it waited.
                if (_always.TryGetValue(direction, out var kept))
                    return kept;
                var gui = Rush.GuiHelper;
                // Without a front end there is no one to ask: the target is kept.
                if (gui == null)
                    return TargetExist.Skip;
                // OnUiThread hands back the front end's Task, which is awaited here. The target is
                // marked NoAppend when its client cannot append.
                var ret = await OnUiThread(() => gui.AskFileExistAction(FileInfo(item.SourceName, source, false), FileInfo(item.TargetName, target, !canAppend)));
                if (ret.Always)
                    _always[direction] = ret.TaskExist;
                return ret.TaskExist;
            }
            finally
            {
                _askLock.Release();
            }
        }

        private static TransferFileInfo FileInfo(string path, RushFileInfo info, bool noAppend)
        {
            return new TransferFileInfo { Name = path, Size = info.Size, Date = info.Date, NoAppend = noAppend };
        }

        /// <summary>
        /// The file filters of either side may skip the item.
        /// </summary>
        private static bool IsFiltered(TransferItem item)
        {
            var direction = item.GetTransferType();
            // The name matched is DisplayText, and a filter on either server can skip the item.
            return FileViewModel.SkipsTransfer(item.SourceServer, item.DisplayText, item.IsDir, direction)
                || FileViewModel.SkipsTransfer(item.TargetServer, item.DisplayText, item.IsDir, direction);
        }

        /// <summary>
        /// Moves an ended item to its list, or back to waiting when it was stopped, and lists
        /// again the panes on its target folder once the queue has nothing more for it.
        /// </summary>
        private void Finish(TransferItem item, TransferState end)
        {
            var dir = ParentDir(item.TargetName);
            bool refresh = false;
            Change(() =>
            {
                // Freeing the slot first lets the closing Pump reuse it.
                _running.Remove(item);
                if (end == TransferState.Wait)
                {
                    item.SetProgress(0, 0);
                    item.TransferState = end;
                }
                else if (_queue.Remove(item))
                {
                    item.TransferState = end;
                    (end == TransferState.Finished ? _successful : end == TransferState.Failed ? _failed : _skipped).Add(item);
                }
                if (end == TransferState.Finished && !item.IsDir)
                    _files[(int)item.GetTransferType()]++;
                // A refresh happens only when no queued item targets the same folder on the same
                // server: the last of three files into /a/ refreshes /a/ once.
                refresh = end != TransferState.Wait
                    && !_queue.Any(i => i.TargetServer.IsSameServer(item.TargetServer) && ParentDir(i.TargetName) == dir);
            });
            var gui = Rush.GuiHelper;
            if (refresh && gui != null)
            {
                OnUiThread(() =>
                {
                    gui.RefreshFileList(dir, item.TargetServer);
                    return true;
                });
            }
            // Each ended item either refills its slot or ends the run.
            Pump();
        }

        /// <summary>
        /// The folder of a path as the panes show it: '/' separators, ending with '/'.
        /// </summary>
        private static string ParentDir(string path)
        {
            var trimmed = path.TrimEnd('/', '\\');
            // "/a/b/c.txt" gives "/a/b/", "/a/b/" gives "/a/", and "C:\x\y" gives "C:/x/". A name
            // with no separator gives the empty string.
            return Rush.FormatDir(trimmed.Substring(0, trimmed.LastIndexOfAny(new[] { '/', '\\' }) + 1));
        }
    }
}
