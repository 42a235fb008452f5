using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using US.OpenServer;
using US.OpenServer.Configuration;
using System.Threading;
using System.Threading.Tasks;
using US.CloudServer;
using US.CloudServer.Protocols;
using US.OpenServer.Protocols.DatabaseAuth;
using System.IO;
using US.Todo.ViewModels;
using System.Collections.ObjectModel;
using System.Media;
using System.Windows.Threading;

namespace US.Todo
{
    /// <summary>
    /// Implements INotifyPropertyChanged so that Status, StatusImage, Title, SelectedListViewModel
    /// and AccountImage can be bound. Most public methods are thin wrappers over roap.InvokeMethod.
    /// The blocking forms return the server's result, and the forms that take an OnCompleteDelegate
    /// report only failures, through OnMethodComplete.
    /// </summary>
    public class MyController : INotifyPropertyChanged, IDisposable
    {
        const string TITLE = "Todo";
        const string INITIAL_STATUS = "Not Connected";
        const string INITIAL_IMAGE = "/Images/preconnect.png";
        /// <summary>
        /// Key read and written in the executable's own config file by PlaySoundOption.
        /// </summary>
        const string PLAY_SOUND = "PlaySound";

        /// <summary>
        /// Created once in the constructor and never replaced. Login, Close, OpenAccountManager,
        /// AddAccount and the two send methods all lock on this object, so the lock target stays
        /// stable for the controller's lifetime.
        /// </summary>
        Client client;
        ObjectInterfaceDefinition accountManager;
        ObjectInterfaceDefinition todo;
        /// <summary>
        /// Null until Login or OpenAccountManager has run, and set back to null by Close. Every
        /// remote call in this class dereferences it, so those calls need an open session.
        /// </summary>
        RemoteObjectAccessProtocolClient roap;
        /// <summary>
        /// One instance for the controller's lifetime. CopyFrom and Clear change it in place. The
        /// event handlers change it only after they have moved onto the dispatcher thread.
        /// </summary>
        Schema schema;
        /// <summary>
        /// Started by the first successful Login. The null check keeps the logins made by Reconnect
        /// from starting a second copy, and Close nulls it so the next Login starts a fresh thread.
        /// </summary>
        Thread midnightTaskThread;
        Logger logger;

        /// <summary>
        /// Stored by Login and cleared by Close. Reconnect re-sends the stored password together
        /// with the user name taken from AccountViewModel.
        /// </summary>
        String userName;
        String password;

        // Designates the account id assigned by the database auth protocol.  Will be used
        // to determine which todoAccount object in the schema that belongs to this client.
        int accountId;
        /// <summary>
        /// Login sets this false and Close sets it true. It is passed by ref to ThreadHelper.Sleep,
        /// and both ReconnectThread and RunMidnightTasks test it as their loop condition.
        /// </summary>
        bool signalClose;
        string title = TITLE;
        string status = INITIAL_STATUS;
        string statusImage = INITIAL_IMAGE;
        /// <summary>
        /// The signed-in user's view model, chosen in LoadSchema by matching accountId. It is null
        /// before the first schema load and after Close.
        /// </summary>
        public AccountViewModel AccountViewModel { get; private set; }
        /// <summary>
        /// Keyed by account id and holds every account the schema knows, including other members of
        /// shared groups. AddGroup resolves members through it, so an account must be in here
        /// before its group is built.
        /// </summary>
        public Dictionary<int, AccountViewModel> AccountViewModels { get; private set; }
        /// <summary>
        /// One view model per task group, the calendar group included. It is an
        /// ObservableCollection bound by the UI, so it is changed on the dispatcher thread.
        /// </summary>
        public ObservableCollection<BaseTaskGroupViewModel> ListViewModels { get; private set; }
        BaseTaskGroupViewModel selectedListViewModel;
        /// <summary>
        /// Set by AddGroup when a group's name equals TaskGroup.CALENDAR. AddTask calls Update on
        /// it without a check, so the calendar group must be added before any task.
        /// </summary>
        public TaskCalendarViewModel TaskCalendarViewModel { get; private set; }
        /// <summary>
        /// Filled only by DownloadSoundThemeNames and null until that runs.
        /// </summary>
        public String[] SoundThemeNames { get; private set; }

        /// <summary>
        /// Fixed id and display-name pairs for task state, with ids 1 to 4 in the listed order.
        /// </summary>
        public TaskState[] TaskStates = new TaskState[]
            {
                new TaskState(1, "New"),
                new TaskState(2, "Assigned"),
                new TaskState(3, "In Progress"),
                new TaskState(4, "Complete")
            };

        /// <summary>
        /// Fixed id and display-name pairs for how a task repeats, with ids 1 to 5.
        /// </summary>
        public ScheduleType[] ScheduleTypes = new ScheduleType[]
            {
                new ScheduleType(1, "Once"),
                new ScheduleType(2, "Daily"),
                new ScheduleType(3, "Weekly"),
                new ScheduleType(4, "Monthly"),
                new ScheduleType(5, "Yearly")
            };

        /// <summary>
        /// Reads Host and Port from appSettings and registers the protocol handlers, but does not
        /// connect. Int32.Parse throws if Port is missing or not a number, so the controller cannot
        /// be built without it.
        /// </summary>
        public MyController()
        {
            schema = new Schema();
            AccountViewModels = new Dictionary<int, AccountViewModel>();
            ListViewModels = new ObservableCollection<BaseTaskGroupViewModel>();

            ServerConfiguration serverConfiguration = new ServerConfiguration();
            serverConfiguration.Host = ConfigurationManager.AppSettings["Host"];
            serverConfiguration.Port = Int32.Parse(ConfigurationManager.AppSettings["Port"]);

            // Each key must equal the id inside its ProtocolConfiguration and the number later
            // passed to client.Initialize: 3 for database auth in Login and OpenAccountManager, 1
            // for keep-alive, 16 for remote object access.
            Dictionary<ushort, US.OpenServer.Protocols.ProtocolConfiguration> protocolConfigurations = new Dictionary<ushort, OpenServer.Protocols.ProtocolConfiguration>();
            protocolConfigurations.Add(3, new US.OpenServer.Protocols.ProtocolConfiguration(3, typeof(US.OpenServer.Protocols.DatabaseAuth.DatabaseAuthProtocolClient)));
            protocolConfigurations.Add(1, new US.OpenServer.Protocols.ProtocolConfiguration(1, typeof(US.OpenServer.Protocols.KeepAlive.KeepAliveProtocol)));
            protocolConfigurations.Add(16, new US.OpenServer.Protocols.ProtocolConfiguration(16, typeof(US.CloudServer.Protocols.RemoteObjectAccessProtocolClient)));

            client = new Client(serverConfiguration, protocolConfigurations);
            logger = client.Logger;
            // Hooked once here, so every later connection made on the same client reports losses
            // to the same handler.
            client.OnConnectionLost += new US.OpenServer.Client.OnConnectionLostHandler(client_OnConnectionLost);
        }

        /// <summary>
        /// Only closes the connection. Unlike Close, it leaves signalClose, the schema and the view
        /// models as they are.
        /// </summary>
        public void Dispose()
        {
            if (client != null)
            {
                client.Close();
            }
        }

        /// <summary>
        /// Reads the live state from client rather than a cached flag. ReconnectThread uses it as
        /// its only test of whether a retry succeeded.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (client == null) return false;

                return client.IsConnected;
            }
        }

        /// <summary>
        /// Has no backing field, so no setter raises its change. OnConnected, SwitchUsers and
        /// Account_PropertyChanged raise "AccountImage" by hand whenever AccountViewModel or its
        /// Image changes.
        /// </summary>
        public BitmapSource AccountImage
        {
            get
            {
                if (AccountViewModel != null)
                    return AccountViewModel.Image;
                else
                    return null;
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the reference changes. Reconnect depends on this setter
        /// to reselect the matching list after LoadSchema has replaced every view model.
        /// </summary>
        public BaseTaskGroupViewModel SelectedListViewModel
        {
            get
            {
                return selectedListViewModel;
            }
            set
            {
                if (selectedListViewModel != value)
                {
                    selectedListViewModel = value;
                    OnPropertyChanged("SelectedListViewModel");
                }
            }
        }

        /// <summary>
        /// Like StatusImage and Title below, it compares before assigning, so setting the same
        /// string again sends no notification.
        /// </summary>
        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                if (status != value)
                {
                    status = value;
                    OnPropertyChanged("Status");
                }
            }
        }

        public string StatusImage
        {
            get
            {
                return statusImage;
            }
            set
            {
                if (statusImage != value)
                {
                    statusImage = value;
                    OnPropertyChanged("StatusImage");
                }
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                if (title != value)
                {
                    title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Opens the executable's config file on every get, rather than using the cached
        /// ConfigurationManager.AppSettings, so a value just saved by the setter is seen at once. A
        /// missing key reads as true, "False" reads as false, and any text Boolean.Parse rejects
        /// throws FormatException.
        /// </summary>
        public Boolean PlaySoundOption 
        {
            get
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var appSettings = config.AppSettings.Settings;
                if (appSettings[PLAY_SOUND] == null || Boolean.Parse(appSettings[PLAY_SOUND].Value))
                {
                    return true;
                }
                return false;
            }
            // Adds the key if it is absent and otherwise updates it. It then saves with Modified.
            // value.ToString() writes "True" or "False", which the getter's Boolean.Parse reads
            // back.
            set
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var appSettings = config.AppSettings.Settings;
                if (appSettings[PLAY_SOUND] == null)
                {
                    appSettings.Add(PLAY_SOUND, value.ToString());
                }
                else
                {
                    appSettings[PLAY_SOUND].Value = value.ToString();
                }
                config.Save(ConfigurationSaveMode.Modified);
            }
        }

        /// <summary>
        /// Holds the client lock for the whole sequence: connect, authenticate, initialize the
        /// keep-alive and object-access protocols, fetch the interface definitions, subscribe,
        /// fetch the schema, then OnConnected. Close and OpenAccountManager therefore cannot
        /// interleave with it. It is called from the UI and, on the dispatcher thread, by
        /// Reconnect.
        /// </summary>
        public void Login(String userName, String password)
        {
            lock (client)
            {
                // Sits outside the try, so a failed connect propagates without the catch below
                // calling Close on a connection that never opened.
                client.Connect();

                try
                {
                    // Cleared here so that a login after Close lets the reconnect and midnight
                    // loops run again.
                    signalClose = false;
                    this.userName = userName;
                    this.password = password;

                    // The cast relies on the constructor having mapped id 3 to
                    // DatabaseAuthProtocolClient.
                    DatabaseAuthProtocolClient c = (DatabaseAuthProtocolClient)client.Initialize(3);
                    if (!c.Authenticate(userName, password))
                    {
                        // A bad database provider is raised as its own exception type so callers
                        // can tell it apart. Every other refusal is reported with the server's
                        // LastErrorMessage.
                        if (c.LastCommandResult == DatabaseAuthProtocolCommands.FailBadDatabaseProvider)
                        {
                            throw new DatabaseAuthProtocolException(DatabaseAuthProtocolCommands.FailBadDatabaseProvider);
                        }
                        else
                        {
                            throw new Exception(c.LastErrorMessage);
                        }
                    }

                    // LoadSchema uses this to pick out the signed-in user's AccountViewModel.
                    accountId = c.UserId;

                    // Just initialize KeepAlive
                    client.Initialize(1);

                    // Download the account and todo object interface definitions.
                    roap = (RemoteObjectAccessProtocolClient)client.Initialize(16);
                    // These names must match the object names the server publishes. A name it
                    // doesn't know fails the login through the catch below.
                    accountManager = roap.GetInterfaceDefinition("AccountManagerObject");
                    todo = roap.GetInterfaceDefinition("TodoObject");

                    // Download updated schemas.
                    String[] eventNames = new String[] { "AccountUpdatedEvent", 
                                                         "AccountMessageEvent", 
                                                         "TaskGroupAddedEvent",
                                                         "TaskGroupUpdatedEvent", 
                                                         "TaskGroupDeletedEvent", 
                                                         "TaskGroupInviteEvent",
                                                         "TaskGroupMemberAddedEvent", 
                                                         "TaskGroupMemberRemovedEvent", 
                                                         "TaskUpdatedEvent", 
                                                         "TaskDeletedEvent"};

                    // Every name here has a matching case in OnEventTriggeredCallback. Adding an
                    // event means adding it both here and there.
                    roap.Subscribe(todo, eventNames, OnEventTriggered);
                    Schema s = (Schema)roap.InvokeMethod(todo, "GetSchema", new object[] { this });
                    // OnConnected catches and shows its own errors, so Login still returns
                    // normally if building the view models fails.
                    OnConnected(s);

                    if (midnightTaskThread == null)
                    {
                        midnightTaskThread = new Thread(new ThreadStart(RunMidnightTasks));
                        midnightTaskThread.Start();
                    }
                }
                catch (Exception)
                {
                    client.Close();
                    throw;
                }
            }
        }

        private delegate void OnConnectedDelegate(Schema latestSchema);
        /// <summary>
        /// If called off the UI thread, it re-invokes itself synchronously through the dispatcher
        /// and returns, so the body below always runs on the dispatcher thread. The same pattern
        /// opens every event handler in this class.
        /// </summary>
        private void OnConnected(Schema latestSchema)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new OnConnectedDelegate(OnConnected), latestSchema);
                return;
            }

            try
            {
                LoadSchema(accountId, latestSchema);
                StatusImage = @"/Images/connected.png";
                Status = "Online";
                Title = String.Format("{0} ({1}) - Online", TITLE, AccountViewModel.Account.UserName);

                OnPropertyChanged("AccountImage");
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        private delegate void SwitchUsersDelegate();
        /// <summary>
        /// Puts the status, image and title back to their pre-login values after Close. Its
        /// exceptions are logged rather than shown.
        /// </summary>
        void SwitchUsers()
        {
            try
            {
                Initialize();
                StatusImage = @"Images/preconnect.png";
                Status = INITIAL_STATUS;
                Title = TITLE;
                OnPropertyChanged("AccountImage");
            }
            catch (Exception ex)
            {
                client.Logger.Log(ex);
            }
        }


        void Initialize()
        {
        }

        /// <summary>
        /// Tears down the session under the client lock and drops all view and schema state, then
        /// resets the header through SwitchUsers after the lock is released. It clears bound
        /// collections directly, without going through the dispatcher, so callers should be on the
        /// UI thread.
        /// </summary>
        public void Close()
        {
            lock (client)
            {
                client.Close();
                // Ends the ReconnectThread loop so a deliberate close is not undone by a
                // reconnect. Because it is passed by ref into ThreadHelper.Sleep, the waiting
                // loops can also see the change.
                signalClose = true;
                roap = null;
                todo = null;
                accountManager = null;
                ListViewModels.Clear();
                TaskCalendarViewModel = null;
                this.userName = null;
                this.password = null;
                AccountViewModel = null;
                AccountViewModels.Clear();
                schema.Clear();
                // Only the reference is dropped. The old thread stops on its own once it sees
                // signalClose, and the next Login starts a new one.
                midnightTaskThread = null;
            }
            SwitchUsers();
        }

        /// <summary>
        /// Runs in the client's own context. Everything is wrapped in a try so that no exception
        /// goes back into Client, and each loss starts a new reconnect thread.
        /// </summary>
        public void client_OnConnectionLost(object sender, Exception ex)
        {
            try
            {
                logger.Log(ex);
                OnDisconnected();
                new Thread(new ThreadStart(ReconnectThread)).Start();
            }
            catch (Exception)
            {
            }
        }

        private delegate void OnDisconnectedDelegate();
        void OnDisconnected()
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new OnDisconnectedDelegate(OnDisconnected));
                return;
            }

            StatusImage = @"Images/disconnected.png";
            Status = "Offline";
            if (AccountViewModel != null)
            {
                Title = String.Format("Todo ({0}) - Offline", AccountViewModel.Account.UserName);
            }
            else
            {
                Title = TITLE;
            }
        }

        /// <summary>
        /// Keeps trying until IsConnected turns true or Close sets signalClose. Reconnect swallows
        /// its own errors, so the inner catch only covers a failure of the dispatcher call itself.
        /// </summary>
        void ReconnectThread()
        {
            try
            {
                logger.Log(Level.Trace, String.Format("ReconnectThread Started.  SignalClose={0}", signalClose.ToString()));

                while (!signalClose)
                {
                    try
                    {
                        logger.Log(Level.Trace, "ReconnectThread Reconnecting...");
                        Reconnect();
                        logger.Log(Level.Trace, String.Format("ReconnectThread IsConnected={0}", this.IsConnected.ToString()));
                        if (this.IsConnected)
                        {
                            return;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Passes the current ticks and a 30-second span, together with signalClose by
                    // ref. A failed attempt is therefore followed by the next one about 30 seconds
                    // later, unless Close intervenes.
                    ThreadHelper.Sleep(DateTime.Now.Ticks, 30 * TimeSpan.TicksPerSecond, ref signalClose);
                }
            }
            catch (Exception ex)
            {
                logger.Log(ex);
            }
            finally
            {
                logger.Log(Level.Trace, "ReconnectThread Complete");
            }
        }

        private delegate void ReconnectDelegate();
        /// <summary>
        /// Marshals onto the dispatcher thread because Login ends in LoadSchema, which rebuilds
        /// bound collections. Any failure is swallowed, and ReconnectThread decides from
        /// IsConnected whether to try again.
        /// </summary>
        private void Reconnect()
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new ReconnectDelegate(Reconnect));
                return;
            }

            logger.Log(Level.Trace, "UIThread Reconnecting...");
            try
            {
                // Captured before Login, because LoadSchema clears ListViewModels and replaces
                // every view model with a new instance.
                BaseTaskGroupViewModel tgvm = this.SelectedListViewModel;

                // If no account was loaded, AccountViewModel is null, and the exception lands in
                // the empty catch, counting as a failed attempt.
                Login(AccountViewModel.Account.UserName, password);

                if (tgvm != null)
                {
                    foreach (BaseTaskGroupViewModel vm in ListViewModels)
                    {
                        // Lists are matched by Name because the ids are only on the old instances.
                        // If two lists share a name, the first one in ListViewModels is selected.
                        if (vm.Name == tgvm.Name)
                        {
                            this.SelectedListViewModel = vm;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Completion callback for the InvokeMethod calls made with an OnCompleteDelegate. Success
        /// is ignored. A failure is marshalled to the dispatcher, where the second call reaches
        /// ex.Show().
        /// </summary>
        public void OnMethodComplete(int commandId, object returnValue, Exception ex)
        {
            if (ex == null)
            {
                return;
            }

            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new OnCompleteDelegate(OnMethodComplete), commandId, returnValue, ex);
            }
            else
            {
                ex.Show();
            }
        }

        /// <summary>
        /// Rebuilds all view state from a new schema, in an order that matters. Accounts come
        /// first, because AddGroup resolves members through AccountViewModels. Groups come next,
        /// because AddTask needs the group view models and TaskCalendarViewModel. Tasks come last,
        /// then Initialize runs on each list once all its tasks are in.
        /// </summary>
        void LoadSchema(int accountId, Schema latestSchema)
        {
            // Clear the collections
            ListViewModels.Clear();
            TaskCalendarViewModel = null;
            AccountViewModel = null;
            AccountViewModels.Clear();

            // Copy the new schema
            schema.CopyFrom(latestSchema);

            // Create an AccountViewModel for each TodoAccount
            foreach (TodoAccount account in schema.Accounts.Values)
            {
                if (!AccountViewModels.ContainsKey(account.Id))
                {
                    AccountViewModel vm = new AccountViewModel(this, account);
                    vm.LoadImage();

                    AccountViewModels.Add(account.Id, vm);

                    if (vm.Account.Id == accountId)
                    {
                        AccountViewModel = vm;
                        // Forwards Image changes on the signed-in account as AccountImage. The
                        // handler is attached to each newly built view model, and the previous one
                        // has already been dropped by the clear above.
                        AccountViewModel.PropertyChanged += new PropertyChangedEventHandler(Account_PropertyChanged);
                    }
                }
            }

            // Create TaskGroupViewModel for each taskgroup
            foreach (TaskGroup group in schema.Groups.Values)
            {
                AddGroup(group);
            }

            // Create a TaskViewModel for each task
            foreach (Task task in schema.Tasks.Values)
            {
                AddTask(task);
            }

            // Runs only after every task has been inserted, so each list starts from its complete
            // contents.
            foreach (BaseTaskGroupViewModel vm in ListViewModels)
            {
                vm.Initialize();
            }
        }

        public void OpenAccountManager()
        {
            lock (client)
            {
                client.Connect();

                try
                {
                    DatabaseAuthProtocolClient c = (DatabaseAuthProtocolClient)client.Initialize(3);
                    if (!c.Authenticate("Anonymous", "Anonymous"))
                    {
                        throw new Exception("Access denied.");
                    }

                    // Just initialize KeepAlive
                    client.Initialize(1);

                    // Download the account manager object interface definition.
                    roap = (RemoteObjectAccessProtocolClient)client.Initialize(16);
                    accountManager = roap.GetInterfaceDefinition("AccountManagerObject");
                }
                catch (Exception)
                {
                    client.Close();
                    throw;
                }
            }
        }

        /// <summary>
        /// Needs a session opened by Login or OpenAccountManager. The image is sent as bytes
        /// converted from the view model's BitmapSource.
        /// </summary>
        public void AddAccount(AccountViewModel vm)
        {
            lock (client)
            {
                roap.InvokeMethod(accountManager, "AddAccount", new Object[] { vm.Account, BitmapHelper.BitmapSourceToByteArray(vm.Image) });
            }
        }

        /// <summary>
        /// Opens its own anonymous session and closes the shared client in the finally block, even
        /// if the call fails. If OpenAccountManager itself throws, it has already closed the client
        /// before rethrowing.
        /// </summary>
        public void SendVerificationEmail(string userName)
        {
            OpenAccountManager();
            try
            {
                lock (client)
                {
                    roap.InvokeMethod(accountManager, "SendVerificationEmail", new Object[] { userName });
                }
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// Follows the same open, call, close pattern as SendVerificationEmail, using the same
        /// shared client.
        /// </summary>
        public void SendLoginInfo(string userName)
        {
            OpenAccountManager();
            try
            {
                lock (client)
                {
                    roap.InvokeMethod(accountManager, "SendLoginInfo", new Object[] { userName });
                }
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// Runs the blocking remote call on the thread pool, so the async event handlers can await
        /// it without blocking the dispatcher thread.
        /// </summary>
        Task<TodoAccount> GetAccount(int accountId)
        {
            return System.Threading.Tasks.Task.Run(() => (TodoAccount)roap.InvokeMethod(todo, "GetAccount", new Object[] { this, accountId }));
        }

        /// <summary>
        /// Fire-and-forget update of the account and its image. Failures surface through
        /// OnMethodComplete, and this method does not change the local schema.
        /// </summary>
        public void SetAsync(TodoAccount account, byte[] image)
        {
            roap.InvokeMethod(todo, "SetAccount", new OnCompleteDelegate(OnMethodComplete), new Object[] { this, account, image });
        }

        /// <summary>
        /// Returns null for an account id that has no view model, and callers test for that.
        /// </summary>
        public AccountViewModel GetAccountViewModel(int accountId)
        {
            AccountViewModel vm;
            return AccountViewModels.TryGetValue(accountId, out vm) ? vm : null;
        }

        private delegate void OnAccountUpdatedEventDelegate(TodoAccount account);
        private void OnAccountUpdatedEvent(TodoAccount account)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new OnAccountUpdatedEventDelegate(OnAccountUpdatedEvent), account);
                return;
            }

            try
            {
                if (!schema.Accounts.ContainsKey(account.Id))
                {
                    // New TodoAccount
                    schema.Accounts.Add(account.Id, account);
                    // Checked separately so that schema.Accounts and AccountViewModels cannot end
                    // up with two view models for one id.
                    if (!AccountViewModels.ContainsKey(account.Id))
                    {
                        AccountViewModel vm = new AccountViewModel(this, account);
                        vm.LoadImage();
                        AccountViewModels.Add(account.Id, vm);
                    }
                }
                else
                {
                    // Existing TodoAccount updated
                    schema.Accounts[account.Id].CopyFrom(account);
                }
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        /// <summary>
        /// Only the Image property is forwarded. Other changes on the account view model don't
        /// affect AccountImage.
        /// </summary>
        void Account_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Image")
            {
                OnPropertyChanged("AccountImage");
            }
        }

        /// <summary>
        /// Deletes any existing file and writes the bytes. Every I/O error is swallowed, so callers
        /// go on to use the path and bytes whether or not the write succeeded.
        /// </summary>
        void Save(FileContents fileContents)
        {
            FileInfo fi = new FileInfo(fileContents.Path);
            try
            {
                if (fi.Exists)
                {
                    fi.Delete();
                }
                File.WriteAllBytes(fileContents.Path, fileContents.Bytes);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the decoded image from a background task. The cached file is used unless it is
        /// missing or was last written before dateImageFileCreated. With no date given, any
        /// existing file counts as current. Errors surface through the returned task.
        /// </summary>
        public Task<BitmapSource> GetAccountImage(int accountId, String imageFileName, DateTime? dateImageFileCreated = null)
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                FileContents image;

                // If the image file does not exist or is out of date then download from server
                FileInfo fi = new FileInfo(USPath.GetAccountImagePath(accountId) + @"\" + imageFileName);
                // For example, a cached file last written at 10:00 with a server creation time of
                // 11:00 is fetched again, while one written at 12:00 is read from disk.
                if (!fi.Exists ||
                    (dateImageFileCreated.HasValue && fi.LastWriteTime < dateImageFileCreated))
                {
                    image = GetAccountImageFromServer(accountId);
                }
                else
                {
                    image = GetAccountImageFromDisk(fi);
                }

                return BitmapHelper.ByteArrayToBitmapImage(image.Bytes);
            });
        }

        /// <summary>
        /// Builds the save path through GetPathInFolder, so a server-supplied file name that
        /// resolves outside the account's image folder throws InvalidDataException. The bytes are
        /// returned even if Save could not write them.
        /// </summary>
        FileContents GetAccountImageFromServer(int accountId)
        {
            FileContents fileContents = (FileContents)roap.InvokeMethod(accountManager, "GetUserImage", new object[] { accountId });

            fileContents.Path = GetPathInFolder(USPath.GetAccountImagePath(accountId), fileContents.FileName);
            Save(fileContents);

            return fileContents;
        }

        /// <summary>
        /// Reads the whole file into memory. Path is set to the full path so that the object
        /// matches what the server path produces.
        /// </summary>
        FileContents GetAccountImageFromDisk(FileInfo fi)
        {
            FileContents fileContents = new FileContents();
            fileContents.FileName = fi.Name;
            fileContents.Path = fi.FullName;

            fileContents.Bytes = File.ReadAllBytes(fileContents.Path);

            return fileContents;
        }

        /// <summary>
        /// Runs the remote generation on the thread pool and decodes the returned bytes into a
        /// bitmap for the UI.
        /// </summary>
        public Task<BitmapSource> GenerateIdenticon()
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                byte[] img = (byte[])roap.InvokeMethod(accountManager, "GenerateIdenticon", new object[] { this });
                return BitmapHelper.ByteArrayToBitmapImage(img);
            });
        }

        /// <summary>
        /// Blocking call that returns the signed-in user's stored messages.
        /// </summary>
        public AccountMessage[] GetAccountMessages()
        {
            return (AccountMessage[])roap.InvokeMethod(todo, "GetAccountMessages", new object[] { this });
        }


        public void Delete(AccountMessage message)
        {
            roap.InvokeMethod(todo, "DeleteAccountMessage", new object[] { this, message.Id });
        }

        private delegate void OnAccountMessageEventDelegate(AccountMessage am);
        /// <summary>
        /// Shows the sender and text in a message box. Dispatcher.Invoke is synchronous, so the
        /// thread-pool thread that delivered the event waits until the box is dismissed.
        /// </summary>
        private void OnAccountMessageEvent(AccountMessage am)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new OnAccountMessageEventDelegate(OnAccountMessageEvent), am);
                return;
            }

            try
            {
                String message = String.Format("Message From:  {0}\r\n\r\n{1}", am.FromAccountName, am.Message);
                MessageBoxExtensions.Show(message);
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        /// <summary>
        /// Add and Set are blocking calls, and neither changes local state. The lists change only
        /// when the server's TaskGroupAdded or TaskGroupUpdated event arrives.
        /// </summary>
        public void Add(US.Todo.TaskGroup value)
        {
            roap.InvokeMethod(todo, "AddTaskGroup", new Object[] { this, value });
        }

        public void Set(US.Todo.TaskGroup value)
        {
            roap.InvokeMethod(todo, "SetTaskGroup", new Object[] { this, value });
        }

        /// <summary>
        /// Fire-and-forget. The list is removed locally only when TaskGroupDeletedEvent arrives.
        /// </summary>
        public void Delete(TaskGroupViewModel vm)
        {
            roap.InvokeMethod(todo, "DeleteTaskGroup", new OnCompleteDelegate(OnMethodComplete), new Object[] { this, vm.TaskGroup.Id });
        }

        /// <summary>
        /// Linear search by group id over ListViewModels, returning null if no list has that id.
        /// </summary>
        public BaseTaskGroupViewModel GetBaseTaskGroupViewModel(int taskGroupId)
        {
            foreach (BaseTaskGroupViewModel vm in ListViewModels)
            {
                if (vm.TaskGroup.Id == taskGroupId)
                {
                    return vm;
                }
            }

            return null;
        }

        private delegate void OnTaskGroupAddedEventDelegate(GroupSchema groupSchema);
        /// <summary>
        /// Merges a group sent by the server and selects it. Unknown member accounts are fetched
        /// first, then the group, members, tasks and recurring states are added only where their
        /// ids are absent, so existing objects are kept. It is async void, so Dispatcher.Invoke
        /// returns at the first await, and the rest resumes on the dispatcher with errors caught by
        /// the try below.
        /// </summary>
        async void OnTaskGroupAddedEvent(GroupSchema groupSchema)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new OnTaskGroupAddedEventDelegate(OnTaskGroupAddedEvent), groupSchema);
                return;
            }

            try
            {
                // Add TodoAccounts if needed (needed when another user joins a group).
                foreach (TaskGroupMember member in groupSchema.Members.Values)
                {
                    if (schema.Accounts.ContainsKey(member.Id) == false)
                    {
                        // need to fetch from the server
                        var ta = await GetAccount(member.Id);
                        schema.Accounts.Add(ta.Id, ta);
                    }
                }

                // Entries already present keep their existing objects and are not overwritten by
                // the incoming ones.
                if (!schema.Groups.ContainsKey(groupSchema.Group.Id))
                {
                    schema.Groups.Add(groupSchema.Group.Id, groupSchema.Group);
                }

                if (!schema.Members.ContainsKey(groupSchema.Group.Id))
                {
                    schema.Members.Add(groupSchema.Group.Id, groupSchema.Members);
                }

                foreach (Task task in groupSchema.Tasks)
                {
                    if (!schema.Tasks.ContainsKey(task.Id))
                    {
                        schema.Tasks.Add(task.Id, task);
                    }
                }

                foreach (ReaccuringTaskState rts in groupSchema.ReaccuringTaskStates)
                {
                    if (!schema.ReaccuringTaskStates.ContainsKey(rts.Id))
                    {
                        schema.ReaccuringTaskStates.Add(rts.Id, rts);
                    }
                }

                // A separate pass that also covers members whose accounts were already in the
                // schema but had no view model yet, so AddGroup can find them all.
                foreach (TaskGroupMember member in groupSchema.Members.Values)
                {
                    if (!AccountViewModels.ContainsKey(member.Id))
                    {
                        if (schema.Accounts.ContainsKey(member.Id))
                        {
                            TodoAccount ta = schema.Accounts[member.Id];
                            AccountViewModel vm = new AccountViewModel(this, ta);
                            vm.LoadImage();
                            AccountViewModels.Add(ta.Id, vm);
                        }
                    }
                }

                // AddGroup returns the existing view model if the group is already listed, and
                // whichever it returns becomes the selection.
                SelectedListViewModel = AddGroup(groupSchema.Group);
                foreach (Task task in groupSchema.Tasks)
                {
                    AddTask(task);
                }
                // Runs after the group's tasks have been inserted, as LoadSchema does for a full
                // load.
                SelectedListViewModel.Initialize();
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        private delegate void OnTaskGroupUpdatedEventDelegate(US.Todo.TaskGroup group);
        /// <summary>
        /// Updates the stored TaskGroup in place. The view model built from the same object
        /// therefore sees the change, and no view model is touched here.
        /// </summary>
        void OnTaskGroupUpdatedEvent(US.Todo.TaskGroup group)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new OnTaskGroupUpdatedEventDelegate(OnTaskGroupUpdatedEvent), group);
                return;
            }

            try
            {
                if (schema.Groups.ContainsKey(group.Id))
                {
                    schema.Groups[group.Id].CopyFrom(group);
                }
                else
                {
                    // Should never happen but add anyway.
                    schema.Groups.Add(group.Id, group);
                }
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        /// <summary>
        /// Returns the view model for a group, reusing one already listed with the same id,
        /// otherwise building a calendar or a regular list view model. If the schema has a member
        /// map for the group, it rebuilds Members from it on every call. The view model is added to
        /// ListViewModels only if it isn't there already.
        /// </summary>
        BaseTaskGroupViewModel AddGroup(US.Todo.TaskGroup group)
        {
            BaseTaskGroupViewModel vm = GetBaseTaskGroupViewModel(group.Id);
            if (vm == null)
            {
                if (group.Name == US.Todo.TaskGroup.CALENDAR)
                {
                    // A second group named CALENDAR would replace the view model referenced by
                    // TaskCalendarViewModel, while the first would stay in ListViewModels.
                    vm = TaskCalendarViewModel = new TaskCalendarViewModel(this, group);
                }
                else
                {
                    vm = new TaskGroupViewModel(this, group);
                }
            }

            if (schema.Members.ContainsKey(group.Id))
            {
                Dictionary<Int32, TaskGroupMember> members = schema.Members[group.Id];

                // Have to manually build the collection because data scheme is different
                List<MemberViewModel> list = new List<MemberViewModel>();
                foreach (TaskGroupMember member in members.Values)
                {
                    AccountViewModel account = GetAccountViewModel(member.Id);
                    // Members whose account has no view model yet are left out. For example, with
                    // members {1, 2} and only account 1 loaded, Members holds one entry.
                    if (account != null)
                    {
                        list.Add(new MemberViewModel(account, member));
                    }
                }

                // Sorted with the default string comparison on user name, which follows the
                // current culture.
                var sorted = list.OrderBy(i => i.Account.UserName);
                vm.Members = new ObservableCollection<MemberViewModel>(sorted);
            }

            if (!ListViewModels.Contains(vm))
            {
                ListViewModels.Add(vm);
            }

            return vm;
        }

        private delegate void OnTaskGroupDeletedEventDelegate(int groupId);
        /// <summary>
        /// Removes the list, each of its tasks with their recurring states, its member map and the
        /// group itself. OnTaskDeletedEvent is called directly because this already runs on the
        /// dispatcher thread.
        /// </summary>
        void OnTaskGroupDeletedEvent(int groupId)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new OnTaskGroupDeletedEventDelegate(OnTaskGroupDeletedEvent), groupId);
                return;
            }

            try
            {
                BaseTaskGroupViewModel vm = GetBaseTaskGroupViewModel(groupId);
                if (vm != null)
                {
                    ListViewModels.Remove(vm);
                }

                // Remove all tasks from this group
                IEnumerable<Task> tasks = schema.Tasks.Values.Where(i => i.GroupId == groupId);
                // ToArray takes a snapshot first, because OnTaskDeletedEvent removes entries from
                // schema.Tasks, and removing from a dictionary while it is being enumerated
                // throws.
                foreach (Task task in tasks.ToArray())
                {
                    OnTaskDeletedEvent(groupId, task.Id);
                }

                if (schema.Members.ContainsKey(groupId))
                {
                    schema.Members.Remove(groupId);
                }

                if (schema.Groups.ContainsKey(groupId))
                {
                    schema.Groups.Remove(groupId);
                }
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        public delegate void OnTaskGroupMemberAddedEventDelegate(int taskGroupId, TaskGroupMember member);
        /// <summary>
        /// Makes sure the member's account exists in the schema, fetching it if needed, and has a
        /// view model. It then updates the member in the group's list or appends it. This is async
        /// void, so Dispatcher.Invoke returns at the await.
        /// </summary>
        async void OnTaskGroupMemberAddedEvent(int taskGroupId, TaskGroupMember member)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new OnTaskGroupMemberAddedEventDelegate(OnTaskGroupMemberAddedEvent), taskGroupId, member);
                return;
            }

            try
            {
                TodoAccount account = null;
                if (!schema.Accounts.ContainsKey(member.Id))
                {
                    // need to fetch from the server
                    account = await GetAccount(member.Id);
                    schema.Accounts.Add(account.Id, account);
                }
                else
                {
                    account = schema.Accounts[member.Id];
                }

                if (!AccountViewModels.ContainsKey(member.Id))
                {
                    AccountViewModel avm = new AccountViewModel(this, account);
                    avm.LoadImage();
                    AccountViewModels.Add(account.Id, avm);
                }

                BaseTaskGroupViewModel vm = GetBaseTaskGroupViewModel(taskGroupId);
                if (vm != null)
                {
                    foreach (MemberViewModel mvm in vm.Members)
                    {
                        if (mvm.Account.Id == member.Id)
                        {
                            mvm.Member.CopyFrom(member);
                            // An existing member is updated in place, and the return skips the
                            // append below.
                            return;
                        }
                    }

                    // A new member is appended at the end rather than in the user-name order
                    // AddGroup uses.
                    vm.Members.Add(new MemberViewModel(AccountViewModels[member.Id], member));
                }
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        public delegate void OnTaskGroupMemberRemovedEventDelegate(int taskGroupId, int accountId);
        /// <summary>
        /// Removes the member from the list view model and from schema.Members. Either part is
        /// skipped if the group or member is not found.
        /// </summary>
        void OnTaskGroupMemberRemovedEvent(int groupId, int accountId)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new OnTaskGroupMemberRemovedEventDelegate(OnTaskGroupMemberRemovedEvent), groupId, accountId);
                return;
            }

            try
            {
                BaseTaskGroupViewModel vm = GetBaseTaskGroupViewModel(groupId);
                if (vm != null)
                {
                    foreach (MemberViewModel mvm in vm.Members)
                    {
                        if (mvm.Account.Id == accountId)
                        {
                            vm.Members.Remove(mvm);
                            // The break leaves the loop right after the removal, before the
                            // enumerator would move on over a changed collection.
                            break;
                        }
                    }
                }

                if (schema.Members.ContainsKey(groupId))
                {
                    Dictionary<Int32, TaskGroupMember> members = schema.Members[groupId];
                    if (members.ContainsKey(accountId))
                    {
                        members.Remove(accountId);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        /// <summary>
        /// Fire-and-forget. The invitation goes to the user by name, and failures surface through
        /// OnMethodComplete.
        /// </summary>
        public void Invite(String userName, TaskGroup group)
        {
            roap.InvokeMethod(todo, "InviteAccountToTaskGroup", new OnCompleteDelegate(OnMethodComplete), new Object[] { this, userName, group.Id });
        }

        public TaskGroupInvitation[] GetInvitations()
        {
            return (TaskGroupInvitation[])roap.InvokeMethod(todo, "GetTaskGroupInvitations", new object[] { this });
        }

        public void UnassignAccountFromTaskGroup(TaskGroup group, Account member)
        {
            roap.InvokeMethod(todo, "UnassignAccountFromTaskGroup", new OnCompleteDelegate(OnMethodComplete), new object[] { this, group.Id, member.Id});
        }

        /// <summary>
        /// Returns every known account that is not already in the list's Members, which can include
        /// the signed-in user. For example, known accounts {1, 2, 3} with members {1, 3} give [2].
        /// </summary>
        public AccountViewModel[] GetAvailableMembers(TaskGroupViewModel tgvm)
        {
            Dictionary<int, AccountViewModel> dict = new Dictionary<int, AccountViewModel>();
            foreach (AccountViewModel avm in AccountViewModels.Values)
            {
                dict.Add(avm.Account.Id, avm);
            }

            // Remove account members
            foreach (MemberViewModel member in tgvm.Members)
            {
                if (dict.ContainsKey(member.Account.Id))
                {
                    dict.Remove(member.Account.Id);
                }
            }
            return dict.Values.ToArray();
        }

        private delegate void OnTaskGroupInviteEventDelegate(TaskGroupInvitation invitation);
        /// <summary>
        /// Yes accepts and No declines. Any other result, such as closing the box, sends no
        /// response.
        /// </summary>
        public void OnTaskGroupInviteEvent(TaskGroupInvitation invitation)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new OnTaskGroupInviteEventDelegate(OnTaskGroupInviteEvent), invitation);
                return;
            }

            try
            {
                MessageBoxResult result = MessageBoxExtensions.AskQuestion(String.Format("{0} has invited you to join their {1} list.\r\n\r\nClick Yes to accept.", invitation.Invitor, invitation.TaskGroup.Name));
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        RespondToTaskGroupInvitation(invitation.TaskGroup, true);
                        break;

                    case MessageBoxResult.No:
                        RespondToTaskGroupInvitation(invitation.TaskGroup, false);
                        break;
                }
                return;
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        /// <summary>
        /// Blocking call. Accepting is expected to be followed by the server's events for the
        /// group.
        /// </summary>
        public void RespondToTaskGroupInvitation(TaskGroup group, Boolean accept)
        {
            roap.InvokeMethod(todo,
                              "RespondToTaskGroupInvitation",
                              new Object[] { this, group.Id, accept });
        }

        /// <summary>
        /// A missing date becomes new DateTime(), which is DateTime.MinValue. The blocking call
        /// returns the server's copy of the task and does not change the local schema.
        /// </summary>
        public Task Set(Task task, DateTime? date = null)
        {
            if (!date.HasValue)
            {
                date = new DateTime();
            }
            return (Task)roap.InvokeMethod(todo, "SetTask", new Object[] { this, task, date.Value });
        }

        /// <summary>
        /// Adds the task only if its id is absent. No view model is changed.
        /// </summary>
        public void AddToSchema(Task task)
        {
            if (!schema.Tasks.ContainsKey(task.Id))
            {
                schema.Tasks.Add(task.Id, task);
            }
        }

        /// <summary>
        /// The same call as Set above with the same date default, but non-blocking, with only
        /// failures reported through OnMethodComplete.
        /// </summary>
        public void SetAsync(Task task, DateTime? date = null)
        {
            if (!date.HasValue)
            {
                date = new DateTime();
            }
            roap.InvokeMethod(todo, "SetTask", new OnCompleteDelegate(OnMethodComplete), new Object[] { this, task, date.Value });
        }

        /// <summary>
        /// SetSortOrder and SetSortOrderEx are both fire-and-forget. SetSortOrderEx places taskId
        /// after afterTaskId.
        /// </summary>
        public void SetSortOrder(Task task)
        {
            roap.InvokeMethod(todo, "SetSortOrder", new OnCompleteDelegate(OnMethodComplete), new object[] { this, task });
        }

        public void SetSortOrderEx(int taskId, int afterTaskId)
        {
            roap.InvokeMethod(todo, "SetSortOrderEx", new OnCompleteDelegate(OnMethodComplete), new object[] { this, taskId, afterTaskId });
        }

        /// <summary>
        /// Blocking call that sends the whole task object. Local removal waits for
        /// TaskDeletedEvent.
        /// </summary>
        public void Delete(Task task)
        {
            roap.InvokeMethod(todo, "DeleteTask", new Object[] { this, task });
        }

        /// <summary>
        /// Inserts the task into each TaskGroupViewModel whose group id matches and that doesn't
        /// already hold it, then always passes it to the calendar.
        /// </summary>
        private void AddTask(Task task)
        {
            foreach (BaseTaskGroupViewModel vm in ListViewModels)
            {
                TaskGroupViewModel tgvm = vm as TaskGroupViewModel;
                if (tgvm != null && tgvm.TaskGroup.Id == task.GroupId && !tgvm.Contains(task))
                {
                    tgvm.Insert(task);
                }
            }

            TaskCalendarViewModel.Update(task);
        }

        /// <summary>
        /// Returns the first stored state for the task dated within [startDate, startDate plus one
        /// day), in dictionary order. If there is none, it returns an unsaved placeholder with id 0
        /// in the Assigned state. For example, with startDate at midnight, a state at 09:00 that
        /// day matches and one at the next midnight does not.
        /// </summary>
        public ReaccuringTaskState GetReaccuringTaskState(Task task, DateTime startDate)
        {
            DateTime endDate = startDate.AddDays(1);
            var result = schema.ReaccuringTaskStates.Values.Where(i => i.TaskId == task.Id &&
                                                                       i.Date >= startDate &&
                                                                       i.Date < endDate);
            foreach (ReaccuringTaskState rts in result)
            {
                return rts;
            }

            return new ReaccuringTaskState(0, task.Id, task.AssignedId, US.Todo.TaskStates.Assigned, startDate);
        }

        /// <summary>
        /// Builds the calendar rows for a date range. A scheduled task is kept when its next
        /// occurrence from startDate is between startDate and endDate. It gets one row for each
        /// stored state dated in the range, plus a placeholder row when no stored state is dated
        /// exactly at startDate. Tasks whose group has no view model are skipped.
        /// </summary>
        public ObservableCollection<TaskViewModel> GetTasks(DateTime startDate, DateTime endDate)
        {
            ObservableCollection<TaskViewModel> tvms = new ObservableCollection<TaskViewModel>();
            IEnumerable<Task> tasks = schema.Tasks.Values.Where(i => i.Schedule != null);
            foreach (Task task in tasks)
            {
                Schedule schedule = task.Schedule;

                DateTime? dt = schedule.GetNextScheduledTime(startDate);

                if (Schedule.IsBetween(dt, startDate, endDate))
                {
                    IEnumerable<ReaccuringTaskState> rtss = schema.ReaccuringTaskStates.Values.Where(i => i.TaskId == task.Id &&
                                                                     i.Date >= startDate &&
                                                                     i.Date < endDate);

                    BaseTaskGroupViewModel vm = GetBaseTaskGroupViewModel(task.GroupId);
                    if (vm != null)
                    {
                        Boolean addNew = true;
                        foreach (ReaccuringTaskState rts in rtss)
                        {
                            // For example, a stored state at exactly startDate suppresses the
                            // placeholder, while a state at 09:00 the same day yields its own row
                            // plus a placeholder.
                            if (startDate == rts.Date)
                            {
                                addNew = false;
                            }

                            tvms.Add(new TaskViewModel(vm, task, rts));
                        }

                        if (addNew)
                        {
                            tvms.Add(new TaskViewModel(vm, task, new ReaccuringTaskState(0, task.Id, task.AssignedId, US.Todo.TaskStates.Assigned, startDate)));
                        }
                    }
                }
            }

            return tvms;
        }

        private delegate void OnTaskUpdatedEventDelegate(Task task, ReaccuringTaskState rts);
        /// <summary>
        /// Merges a changed or new task and its optional recurring state into the schema, then
        /// refreshes the views. When a task moves from incomplete to complete, the completion sound
        /// of the account it was assigned to is played.
        /// </summary>
        void OnTaskUpdatedEvent(Task task, ReaccuringTaskState rts)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new OnTaskUpdatedEventDelegate(OnTaskUpdatedEvent), task, rts);
                return;
            }

            try
            {
                if (schema.Tasks.ContainsKey(task.Id))
                {
                    // The copy is taken before CopyFrom overwrites the stored object, which keeps
                    // the old IsComplete and AssignedId for the comparison below.
                    Task wasTask = new Task(schema.Tasks[task.Id]);
                    schema.Tasks[task.Id].CopyFrom(task);
                    if (!wasTask.IsComplete && task.IsComplete)
                    {
                        AccountViewModel avm = GetAccountViewModel(wasTask.AssignedId);
                        if (avm != null)
                            PlaySound(avm.Account, SoundTypes.ItemComplete);
                    }
                }
                else
                {
                    // Add new
                    schema.Tasks.Add(task.Id, task);
                }

                if (rts != null)
                {
                    if (schema.ReaccuringTaskStates.ContainsKey(rts.Id))
                    {
                        schema.ReaccuringTaskStates[rts.Id].CopyFrom(rts);
                    }
                    else
                    {
                        schema.ReaccuringTaskStates.Add(rts.Id, rts);
                    }
                }

                // Passes the schema's instance rather than the event's, so for an existing task
                // the object the view models already hold is the one refreshed.
                AddTask(schema.Tasks[task.Id]);
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        private delegate void OnTaskDeletedEventDelegate(int taskGroupId, int taskId);
        /// <summary>
        /// Every list view model first gets the chance to drop the task. After that, the task and
        /// its recurring states are removed from the schema only if it is still there.
        /// </summary>
        void OnTaskDeletedEvent(int taskGroupId, int taskId)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new OnTaskDeletedEventDelegate(OnTaskDeletedEvent), taskGroupId, taskId);
                return;
            }

            try
            {
                // Give each BaseTaskGroupViewModel a chance to remove the item from the object model
                foreach (BaseTaskGroupViewModel vm in ListViewModels)
                {
                    vm.OnTaskDeleted(taskId);
                }

                // Remove from the schema
                if (schema.Tasks.ContainsKey(taskId))
                {
                    OnTaskDeleted(taskId);
                }
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        /// <summary>
        /// Removes the task's recurring states before the task itself. ToArray snapshots the
        /// matches so the dictionary isn't changed while the query enumerates it.
        /// </summary>
        void OnTaskDeleted(int taskId)
        {
            IEnumerable<ReaccuringTaskState> result = schema.ReaccuringTaskStates.Values.Where(i => i.TaskId == taskId);
            foreach (ReaccuringTaskState rts in result.ToArray())
            {
                schema.ReaccuringTaskStates.Remove(rts.Id);
            }

            schema.Tasks.Remove(taskId);
        }

        /// <summary>
        /// Blocking call with no arguments that replaces SoundThemeNames with the server's list.
        /// </summary>
        public void DownloadSoundThemeNames()
        {
            SoundThemeNames = (string[])roap.InvokeMethod(todo, "GetSoundThemesNames", null);
        }

        /// <summary>
        /// Does nothing when the option is off or the account has no sound for this type.
        /// SoundPlayer.Play loads and plays on its own, so the caller does not wait for the sound
        /// to finish.
        /// </summary>
        public void PlaySound(TodoAccount account, SoundTypes type)
        {
            if (PlaySoundOption)
            {
                String fileName = GetSoundFileName(account, type);
                if (fileName != null)
                {
                    SoundPlayer player = new SoundPlayer(fileName);
                    player.Play();
                }
            }
        }

        /// <summary>
        /// Returns a local path for the account's sound of this type, or null if none is
        /// configured. Theme sounds are kept per theme folder and account sounds per account
        /// folder. A file is downloaded again when it is missing or was created before the server's
        /// DateFileCreated.
        /// </summary>
        public String GetSoundFileName(TodoAccount account, SoundTypes type)
        {
            if (account.SoundDetails.ContainsKey(type))
            {
                SoundDetail soundDetail = account.SoundDetails[type];
                if (soundDetail.IsThemeSound)
                {
                    // Does the check sound exist on the local disk drive in the correct theme folder and is the creation date
                    // local drive version lower than the server version.
                    FileInfo fi = new FileInfo(USPath.GetThemeSoundPath(account.SoundTheme) + @"\" + soundDetail.FileName);
                    if (!fi.Exists ||
                        fi.CreationTime < soundDetail.DateFileCreated)
                    {
                        String fileName = DownloadThemeSound(account.SoundTheme, type);
                        fi = new FileInfo(fileName);
                        // Stores the downloaded file's own creation time, so the next call
                        // compares the file against itself and reuses it. For example, with a
                        // server time of 10:00 and a file created at 10:05, 10:05 is stored and
                        // the file is not fetched again.
                        soundDetail.DateFileCreated = fi.CreationTime;
                    }
                    return fi.FullName;
                }
                else
                {
                    FileInfo fi = new FileInfo(USPath.GetAccountSoundPath(account.Id) + @"\" + soundDetail.FileName);
                    if (!fi.Exists ||
                        fi.CreationTime < soundDetail.DateFileCreated)
                    {
                        // The account branch returns the download path directly and, unlike the
                        // theme branch, leaves DateFileCreated unchanged.
                        return DownloadAccountSound(account.Id, type);
                    }

                    return fi.FullName;
                }
            }

            return null;
        }

        String DownloadThemeSound(String soundTheme, SoundTypes type)
        {
            // The sound type is sent as its underlying byte value.
            FileContents fileContents = (FileContents)roap.InvokeMethod(todo, "GetThemeSound", new object[] { soundTheme, (byte)type });

            fileContents.Path = GetPathInFolder(USPath.GetThemeSoundPath(soundTheme), fileContents.FileName);
            Save(fileContents);

            return fileContents.Path;
        }

        String DownloadAccountSound(int accountId, SoundTypes type)
        {
            // Saves under the account's sound folder through GetPathInFolder and returns that
            // path, even if Save could not write the file.
            FileContents fileContents = (FileContents)roap.InvokeMethod(todo, "GetAccountSound", new object[] { accountId, (byte)type });

            fileContents.Path = GetPathInFolder(USPath.GetAccountSoundPath(accountId), fileContents.FileName);
            Save(fileContents);

            return fileContents.Path;
        }

        /// <summary>
        /// Joins folder and file name, and throws InvalidDataException if the name resolves outside
        /// the folder, comparing without regard to case. For example, "a.wav" in C:\s passes, while
        /// "..\b.wav" resolves to C:\b.wav and is rejected. The trailing backslash on basePath
        /// keeps C:\s2\x from matching C:\s. It returns the joined path, not the normalized one.
        /// </summary>
        private static String GetPathInFolder(String folder, String fileName)
        {
            String path = folder + @"\" + fileName;
            String basePath = Path.GetFullPath(folder + @"\");
            String fullPath = Path.GetFullPath(path);
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Invalid file name.");
            }
            return path;
        }

        /// <summary>
        /// Packs the three arguments into one array for the thread pool, so the routing and the
        /// dispatcher hops happen off the thread that delivered the event.
        /// </summary>
        private void OnEventTriggered(ObjectInterfaceDefinition oid, Event e, object[] parameters)
        {
            Boolean queued = ThreadPool.QueueUserWorkItem(new WaitCallback(OnEventTriggeredCallback), new object[] { oid, e, parameters });
            if (!queued)
            {
                throw new Exception("No more threads available.");
            }
        }

        /// <summary>
        /// Unpacks the array in the order OnEventTriggered built it and routes the event by name.
        /// Event names without a case are ignored. A bad cast or any other exception is logged
        /// instead of thrown, since nothing on a pool thread would catch it.
        /// </summary>
        private void OnEventTriggeredCallback(object state)
        {
            try
            {
                Object[] list = (Object[])state;
                ObjectInterfaceDefinition oid = (ObjectInterfaceDefinition)list[0];
                Event e = (Event)list[1];
                Object[] parameters = (Object[])list[2];


                switch (e.Name)
                {
                    case "AccountUpdatedEvent":
                        OnAccountUpdatedEvent((TodoAccount)parameters[0]);
                        break;

                    case "AccountMessageEvent":
                        OnAccountMessageEvent((AccountMessage)parameters[0]);
                        break;

                    case "TaskGroupAddedEvent":
                        OnTaskGroupAddedEvent((GroupSchema)parameters[0]);
                        break;

                    case "TaskGroupUpdatedEvent":
                        OnTaskGroupUpdatedEvent((TaskGroup)parameters[0]);
                        break;

                    case "TaskGroupDeletedEvent":
                        OnTaskGroupDeletedEvent((int)parameters[0]);
                        break;

                    case "TaskGroupInviteEvent":
                        OnTaskGroupInviteEvent((TaskGroupInvitation)parameters[0]);
                        break;

                    case "TaskUpdatedEvent":
                        OnTaskUpdatedEvent((Task)parameters[0], (ReaccuringTaskState)parameters[1]);
                        break;

                    case "TaskDeletedEvent":
                        OnTaskDeletedEvent((int)parameters[0], (int)parameters[1]);
                        break;

                    case "TaskGroupMemberAddedEvent":
                        OnTaskGroupMemberAddedEvent((int)parameters[0], (TaskGroupMember)parameters[1]);
                        break;

                    case "TaskGroupMemberRemovedEvent":
                        OnTaskGroupMemberRemovedEvent((int)parameters[0], (int)parameters[1]);
                        break;
                }
            }
            catch (Exception ex)
            {
                client.Logger.Log(ex);
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event on whatever thread calls it. The property setters that call it are used
        /// from the dispatcher thread.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// The FileDownloader instance is not kept, so everything it does starts from its
        /// constructor, using the client's logger and the manual-request flag.
        /// </summary>
        public void CheckForUpdate(Boolean isManualRequest = false)
        {
            new FileDownloader(client.Logger, isManualRequest);
        }

        /// <summary>
        /// Anchors start at today's local midnight and repeatedly hands ThreadHelper.Sleep that
        /// anchor, a one-day span and signalClose. The anchor then moves one day forward, so each
        /// wait is tied to a midnight rather than to when the previous wait ended. An exception
        /// ends the thread silently.
        /// </summary>
        void RunMidnightTasks()
        {
            DateTime start;
            try
            {
                start = DateTime.Now;
                // For example, a thread started at 15:30 sets start to 00:00 of the same day
                // before the first wait.
                start = new DateTime(start.Year, start.Month, start.Day, 0, 0, 0);
                while (!signalClose)
                {
                    ThreadHelper.Sleep(start.Ticks, TimeSpan.TicksPerDay, ref signalClose);
                    start = start.AddTicks(TimeSpan.TicksPerDay);
                    // Checked after each wait so that a controller closed during the wait doesn't
                    // touch the dispatcher or the calendar.
                    if (signalClose)
                    {
                        break;
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Null after Close, or when the schema had no calendar group, and then the
                        // day's tasks are skipped.
                        if (TaskCalendarViewModel != null)
                        {
                            TaskCalendarViewModel.RunMidnightTasks();
                        }
                    });
                }
            }
            catch (Exception)
            {
            }
        }

        private delegate void ArrayDelegate(object objectArray);
        private delegate void VoidDelegate();
    }
}
