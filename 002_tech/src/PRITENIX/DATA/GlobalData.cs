using PRITENIX;
using PRITENIX.HUB;
using PRITENIX.Paths;
using PRITENIX.Service;
using Microsoft.AspNetCore.Components;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Security.Cryptography;
using tech.pritenix.portal;

namespace PRITENIX.DATA
{
    public class GlobalData : keyboardListener.IBarcodeListenerDataService, Instalation.IInstalationDataService, MSIX.IMSIXDataService, INotifyPropertyChanged
    {
        #region ....MSIX
        private bool _MSIX_FileReady = false;
        private int _progressPercent = 0;
        private bool msix_UpdateReady = false;
        private bool _MSIX_UpdateRequired = false;
        #endregion
        public string? AKTIVACE_activationCode { get; set; }
        public string? AKTIVACE_string1 { get; set; }
        public string? AKTIVACE_string2 { get; set; }
        public void ProcessIncomingUri(string sCode, string sApp)
        {
            AKTIVACE_activationCode = sCode;
            AKTIVACE_string1 = sApp;
            _toastService.ShowToast("Nové parametry", $"appId: {AKTIVACE_string1}, registrationCode: {AKTIVACE_activationCode}");
        }
        public void ShowIncomingUri()
        {
            _toastService.ShowToast("Nové parametry", $"appId: {AKTIVACE_string1}, registrationCode: {AKTIVACE_activationCode}");
        }
        public async Task SWITCH_USER_COMPANY_OFFLINE(string OnSuccesNavigateTo)
        {
            ReturnValues.ReturnValue__OK_Error retval = await InitializeAsync_GlobalData(true, OnSuccesNavigateTo);
            if (retval.Result == ReturnValues.ResultEnum__OK_Error.OK)
            {
                FULL_APP_READY_Keys_data = true;
            }
        }
        public async Task RELoadActivationData(string OnSuccesNavigateTo)
        {
            FULL_APP_READY_Keys_data = false;
            _toastService.ShowToast("Načítání dat", "Probíhá načítání dat z internetu.");
            ReturnValues.ReturnValue__OK_Error retval = await InitializeAsync_GlobalData(OnSuccesNavigateTo);
            if (retval.Result == ReturnValues.ResultEnum__OK_Error.OK)
            {
                FULL_APP_READY_Keys_data = true;
            }
        }
        public async Task ResetActivationData(string sOnSuccesTargetUrl)
        {
            FULL_APP_READY_Keys_data = false;
            _toastService.ShowToast("Načítání dat", "Probíhá načítání dat z internetu.");
            ACTIVE_CompanyItem = null;
            ACTIVE_PowerUserItem = null;
            ACTIVE_UserItem = null;
            ReturnValues.ReturnValue__OK_Error retval = await InitializeAsync_GlobalData(sOnSuccesTargetUrl);
            if (retval.Result == ReturnValues.ResultEnum__OK_Error.OK)
            {
                FULL_APP_READY_Keys_data = true;
            }
        }
        //DATA
        public bool IsOrderInquiryOfferSaveEnabled { get; set; } = true;
        public Dictionary<string, string> FileKeys { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> LOADED_LOCAL_DATA_KEYS { get; set; } = new Dictionary<string, string>();
        public string ScannedBarcode { get; set; }
        public Dictionary<string, int> Barcodes { get; set; } = new Dictionary<string, int>();
        public Guid InstallationId { get; set; }
        public Guid ActiveGuid { get; set; }
        public Guid NextGuid { get; set; }

        public List<string> Images = new List<string>() { "data/panel01.jpg", "data/panel02.jpg", "data/panel03.jpg", "data/panel04.jpg" };

        // ===============================
        //  MSIX UPDATE PROPERTIES
        // ===============================

        public bool MSIX_FileReady
        {
            get => _MSIX_FileReady;
            set
            {
                if (_MSIX_FileReady != value)
                {
                    _MSIX_FileReady = value;
                    OnPropertyChanged(nameof(MSIX_FileReady));
                }
            }
        }

        public int MSIX_ProgressPercent
        {
            get => _progressPercent;
            set
            {
                if (_progressPercent != value)
                {
                    _progressPercent = value;
                    OnPropertyChanged(nameof(MSIX_ProgressPercent));
                }
            }
        }

        public string MSIX_UpdateFileName { get; set; }

        public bool MSIX_UpdateReady
        {
            get => msix_UpdateReady;
            set
            {
                if (msix_UpdateReady != value)
                {
                    msix_UpdateReady = value;
                    OnPropertyChanged(nameof(MSIX_UpdateReady));
                }
            }
        }

        public bool MSIX_UpdateRequired
        {
            get => _MSIX_UpdateRequired;
            set
            {
                if (_MSIX_UpdateRequired != value)
                {
                    _MSIX_UpdateRequired = value;
                    OnPropertyChanged(nameof(MSIX_UpdateRequired));
                }
            }
        }
        #region ....Indexes
        private Dictionary<string, List<OznaceniItem>> _oznaceniByKey = new(StringComparer.Ordinal);
        private Dictionary<string, List<PouzitiItem>> _pouzitiByKey = new(StringComparer.Ordinal);
        private Dictionary<(string key, string plod), List<PouzitiItem>> _pouzitiByKeyPlod = new();

        private static readonly List<OznaceniItem> _emptyOzn = new();
        private static readonly List<PouzitiItem> _emptyPou = new();

        private void BuildFastIndexes()
        {
            _oznaceniByKey = OznaceniItems
                .GroupBy(o => o.MDB_OZNACENI_KEYPRIPRAVEK)
                .ToDictionary(g => g.Key, g => g.ToList(), StringComparer.Ordinal);

            _pouzitiByKey = PouzitiItems
                .GroupBy(p => p.MDB_Sortiment_KeyPripravek)
                .ToDictionary(g => g.Key, g => g.ToList(), StringComparer.Ordinal);

            _pouzitiByKeyPlod = PouzitiItems
                .GroupBy(p => (p.MDB_Sortiment_KeyPripravek, p.MDB_Pouziti_Plodina))
                .ToDictionary(g => g.Key, g => g.ToList());
        }

        public IReadOnlyList<OznaceniItem> LookupOznaceni(string key)
            => _oznaceniByKey.TryGetValue(key, out var list) ? list : _emptyOzn;

        public IReadOnlyList<PouzitiItem> LookupPouzitiByKey(string key)
            => _pouzitiByKey.TryGetValue(key, out var list) ? list : _emptyPou;

        public IReadOnlyList<PouzitiItem> LookupPouzitiByKeyPlodina(string key, string plodina)
            => _pouzitiByKeyPlod.TryGetValue((key, plodina), out var list) ? list : _emptyPou;
        #endregion
        //
        // CHAT
        //
        public CHAT_State CHAT_State { get; set; } = new CHAT_State();

        /// <summary>
        /// Merge konverzací a zpráv uložených na serveru do lokálního stavu.
        /// Zprávy se párují podle Id, zprávy bez Id zůstávají zachovány.
        /// </summary>
        public void ApplyChatsSnapshot(IEnumerable<ChatThread_DTO> snapshotThreads)
        {
            if (CHAT_State == null)
            {
                CHAT_State = new CHAT_State
                {
                    Chats = new List<ChatThread>(),
                    CurrentChatId = null,
                };
            }

            // Aktuální stav v paměti (klíčováno threadId)
            var byId = CHAT_State.Chats
                .Where(c => !string.IsNullOrWhiteSpace(c.ThreadId))
                .ToDictionary(c => c.ThreadId!, c => c);

            foreach (var dto in snapshotThreads ?? Enumerable.Empty<ChatThread_DTO>())
            {
                if (dto == null) continue;

                var threadId = string.IsNullOrWhiteSpace(dto.Id)
                    ? "00000000000000000000000000000000"
                    : dto.Id;

                if (!byId.TryGetValue(threadId, out var t))
                {
                    // Nová konverzace – název ze serveru, jinak výchozí název.
                    t = new ChatThread
                    {
                        ThreadId = threadId,
                        ThreadName = string.IsNullOrWhiteSpace(dto.Name) ? "Nová konverzace" : dto.Name,
                        
                        Participants = new List<string>(),
                        Messages = new List<APP_ChatMessage>(),
                    };
                    byId[threadId] = t;
                }
                else
                {
                    // existující konverzace: název ze serveru jen pokud nějaký přišel
                    if (!string.IsNullOrWhiteSpace(dto.Name))
                        t.ThreadName = dto.Name;
                }

                // rychlý index lokálních zpráv podle Id
                var localById = new Dictionary<string, APP_ChatMessage>();
                foreach (var m in t.Messages.Where(m => !string.IsNullOrWhiteSpace(m.Id)))
                    localById[m.Id] = m;

                foreach (var s in dto.Messages ?? Enumerable.Empty<ChatMessage_DTO>())
                {
                    // Převod do lokálního času
                    var createdLocal = s.CreatedAt.Kind == DateTimeKind.Utc
                        ? s.CreatedAt.ToLocalTime()
                        : s.CreatedAt;


                    // 1) shoda podle Id – nejspolehlivější
                    APP_ChatMessage? match = null;
                    if (!string.IsNullOrWhiteSpace(s.Id) &&
                        localById.TryGetValue(s.Id, out var byIdmatch))
                    {
                        match = byIdmatch;
                    }

                    if (match != null)
                    {
                        // sync metadat ze serveru
                        match.Text = s.Text ?? match.Text;
                        match.SenderId = s.SenderId;
                        match.SenderName = s.SenderName ?? match.SenderName;
                        match.CompanyId = s.CompanyId;
                        match.DocumentId = s.DocumentId;
                        match.CreatedAt = createdLocal;
                        match.ReadBy = s.ReadBy != null ? new HashSet<string>(s.ReadBy) : (match.ReadBy ?? new HashSet<string>());

                        // zpráva je na serveru, označme ji jako doručenou
                        match.Delivery = ChatDeliveryState.Sent;
                    }
                    else
                    {
                        // nová lokální zpráva podle Id ze serveru (nebo fallback)
                        var local = new APP_ChatMessage
                        {
                            Id = string.IsNullOrWhiteSpace(s.Id) ? $"m_{Guid.NewGuid():N}" : s.Id,
                            ThreadId = threadId,
                            ThreadNAme = t.ThreadName,
                            CompanyId = s.CompanyId,
                            DocumentId = s.DocumentId,
                            SenderId = s.SenderId,
                            SenderName = s.SenderName ?? ($"id:-{s.SenderId}-"),
                            Text = s.Text ?? string.Empty,
                            CreatedAt = createdLocal,
                            ReadBy = s.ReadBy != null ? new HashSet<string>(s.ReadBy) : new HashSet<string>(),
                            Delivery = ChatDeliveryState.Sent,
                            SendAttempts = 1,
                            LastAttemptAt = createdLocal,
                        };

                        t.Messages.Add(local);

                        if (!string.IsNullOrWhiteSpace(local.Id))
                            localById[local.Id] = local;
                    }
                }

                // duplicity Id (více zpráv se stejným id necháme jen s nejnovějším CreatedAt)
                var deduped = t.Messages
                    .Where(m => !string.IsNullOrWhiteSpace(m.Id))
                    .GroupBy(m => m.Id!)
                    .Select(g => g.OrderByDescending(m => m.CreatedAt).First())
                    .ToList();

                // zprávy bez Id (lokální neodeslané) přidáme na konec
                var withoutId = t.Messages.Where(m => string.IsNullOrWhiteSpace(m.Id)).ToList();

                // setřídit podle času pro jistotu
                t.Messages = deduped.Concat(withoutId)
                    .OrderBy(m => m.CreatedAt)
                    .ToList();
            }

            // Zpět do state a jen pokud existuje – nastav CurrentChatId
            CHAT_State.Chats = byId.Values
                .OrderByDescending(c => c.Messages.LastOrDefault()?.CreatedAt ?? DateTime.MinValue)
                .ToList();

            if (!CHAT_State.Chats.Any(c => c.ThreadId == CHAT_State.CurrentChatId))
                CHAT_State.CurrentChatId = CHAT_State.Chats.FirstOrDefault()?.ThreadId;
        }

        // Pomocné mapování / dedup:
        private static APP_ChatMessage MapFromDto(ChatMessage_DTO dto)
        {
            var createdLocal = dto.CreatedAt.Kind == DateTimeKind.Utc
                ? dto.CreatedAt.ToLocalTime()
                : dto.CreatedAt;

            return new APP_ChatMessage
            {
                Id = string.IsNullOrWhiteSpace(dto.Id) ? $"m_{Guid.NewGuid():N}" : dto.Id,
                ThreadId = dto.ThreadId ?? string.Empty,
                ThreadNAme = dto.ThreadName ?? string.Empty,
                CompanyId = dto.CompanyId,
                DocumentId = dto.DocumentId,
                SenderId = dto.SenderId,
                SenderName = dto.SenderName ?? dto.SenderId,
                Text = dto.Text ?? string.Empty,
                CreatedAt = createdLocal,
                ReadBy = dto.ReadBy != null ? new HashSet<string>(dto.ReadBy) : new HashSet<string>(),
                Delivery = ChatDeliveryState.Sent,
                SendAttempts = 1,
                LastAttemptAt = DateTime.Now,
            };
        }

        private static bool AreSameMessage(APP_ChatMessage a, APP_ChatMessage b)
        {
            // 1) shoda Id
            if (!string.IsNullOrWhiteSpace(a.Id)
                && !string.IsNullOrWhiteSpace(b.Id)
                && string.Equals(a.Id, b.Id, StringComparison.Ordinal))
                return true;

            // 2) Fallback pro zprávy bez Id:
            // stejný odesílatel + stejný text + blízký čas
            if (!string.Equals(a.SenderId, b.SenderId, StringComparison.Ordinal))
                return false;

            var ta = (a.Text ?? string.Empty).Trim();
            var tb = (b.Text ?? string.Empty).Trim();
            if (!string.Equals(ta, tb, StringComparison.Ordinal))
                return false;

            // toleruj drobný rozdíl v čase
            var dt = Math.Abs((a.CreatedAt - b.CreatedAt).TotalSeconds);
            return dt <= 300; // 5 minut okno; lze upravit
        }

        private static List<string> MergeParticipants(IEnumerable<string> fromServer, IEnumerable<string> fromLocal)
        {
            var set = new List<string>();
            foreach (var srv in fromServer ?? Enumerable.Empty<string>())
                if (!string.IsNullOrWhiteSpace(srv))
                    set.Add(srv);
            foreach (var loc in fromLocal ?? Enumerable.Empty<string>())
                if (!string.IsNullOrWhiteSpace(loc) && !set.Contains(loc))
                    set.Add(loc);
            return set.Distinct().ToList();
        }

        //...... PAGE .............. PAGE ........PAGE
        public IPage_WelrovelCzechGold_State _Page_WelrovelCzechGold_State { get; set; }
        public IPage_OchranaRostlin_State _Page_OchranaRostlin_State { get; set; }
        public IPage_Balicky_State _Page_Balicky_State { get; set; }
        public IPage_Hnojiva_State _Page_Hnojiva_State { get; set; }
        public IPage_Biostimulanty_State _Page_Biostimulanty_State { get; set; }
        public IPage_Osiva_State _Page_Osiva_State { get; set; }
        public IPage_Komodity_State _Page_Komodity_State { get; set; }
        public IPage_DlePouziti_State _Page_DlePouziti_State { get; set; }

        public IPage_Admin_State _Page_Admin_State { get; set; }
        public IPage_PowerUser_State _Page_PowerUser_State { get; set; }
        public IPage_Novinky_State _Page_Novinky_State { get; set; }
        public IPage_Doporucujeme_State _Page_Doporucujeme_State { get; set; }
        public IPage_Akce_State _Page_Akce_State { get; set; }
        IPage_ObjednavkaPoptavkaNabidka_State _Page_ObjednavkaPoptavkaNabidka_State { get; set; }
        public IPage_Faktury_State _Page_Faktury_State { get; set; }
        public IPage_Objednavky_State _Page_Objednavky_State { get; set; }
        public IPage_Poptavky_State _Page_Poptavky_State { get; set; }
        public IPage_MojeFirma_State _Page_MojeFirma_State { get; set; }
        public IPage_WelrovelCzech_State _Page_WelrovelCzech_State { get; set; }

        private ToastService _toastService { get; set; }

        readonly SemaphoreSlim _initlock = new SemaphoreSlim(1, 1);

        public GlobalData(
                IPage_Admin_State page_Admin_State,
                IPage_PowerUser_State page_PowerUser_State,
                IPage_Novinky_State page_Novinky_State,
                IPage_Doporucujeme_State page_Doporucujeme_State,
                IPage_Akce_State page_Akce_State,
                IPage_ObjednavkaPoptavkaNabidka_State page_ObjednavkaPoptavkaNabidka_State,
                IPage_Faktury_State page_Faktury_State,
                IPage_Objednavky_State page_Objednavky_State,
                IPage_Poptavky_State page_Poptavky_State,
                IPage_MojeFirma_State page_companystate,
                IPage_WelrovelCzech_State page_WelrovelCzech_State,
                IPage_WelrovelCzechGold_State page_WelrovelCzechGold_State,
                IPage_OchranaRostlin_State page_OchranaRostlin_State,
                IPage_Balicky_State page_Balicky_State,
                IPage_Hnojiva_State page_Hnojiva_State,
                IPage_Biostimulanty_State page_Biostimulanty_State,
                IPage_Osiva_State page_Osiva_State,
                IPage_Komodity_State page_Komodity_State,
                IPage_DlePouziti_State page_DlePouziti,
                ToastService toastService, SecureDataService secureDataService, IPathsService pathsService, HttpClient httpClient)
        {
            _httpClient = httpClient;
            _Page_Admin_State = page_Admin_State;
            _Page_PowerUser_State = page_PowerUser_State;
            _Page_Novinky_State = page_Novinky_State;
            _Page_Doporucujeme_State = page_Doporucujeme_State;
            _Page_Akce_State = page_Akce_State;
            this._Page_ObjednavkaPoptavkaNabidka_State = page_ObjednavkaPoptavkaNabidka_State;
            _Page_Faktury_State = page_Faktury_State;
            _Page_Objednavky_State = page_Objednavky_State;
            _Page_Poptavky_State = page_Poptavky_State;
            _Page_MojeFirma_State = page_companystate;
            _Page_WelrovelCzech_State = page_WelrovelCzech_State;
            _Page_WelrovelCzechGold_State = page_WelrovelCzechGold_State;
            _Page_OchranaRostlin_State = page_OchranaRostlin_State;
            _Page_Balicky_State = page_Balicky_State;
            _Page_Hnojiva_State = page_Hnojiva_State;
            _Page_Biostimulanty_State = page_Biostimulanty_State;
            _Page_Osiva_State = page_Osiva_State;
            _Page_Komodity_State = page_Komodity_State;
            _Page_DlePouziti_State = page_DlePouziti;
            _secureDataService = secureDataService;
            _pathService = pathsService;
            _toastService = toastService;
        }
        public async Task<ReturnValues.ReturnValue__OK_Error> Invoke_Change()
        {
            OnPropertyChanged(nameof(FULL_APP_READY_Keys_data));
            return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.OK };
        }
        readonly private HttpClient _httpClient;
        private string DownloadsHost => _httpClient.BaseAddress.ToString().TrimEnd('/'); // setting DownloadsBaseAddress
        public readonly SecureDataService _secureDataService;
        public IPathsService _pathService;

        bool ONLINE_or_WASM = false;

        private int _waiterCount = 0;
        private const int INIT_RETRY_MAX = 50;
        private static readonly TimeSpan INIT_RETRY_DELAY_BASE = TimeSpan.FromMilliseconds(1500);

        public async Task<ReturnValues.ReturnValue__OK_Error> InitializeAsync_GlobalData(string onsuccesNavigateTo)
        {
            if (FULL_APP_READY_Keys_data)
            {
                AppReadyType = AppReadyType.AKTUALIZACE_DAT;
                FULL_APP_READY_Keys_data = false;
            }
            try
            {
                ReturnValues.ReturnValue__OK_Error retval = await InitializeAsync_GlobalData(false, onsuccesNavigateTo);
                if (retval.Result == ReturnValues.ResultEnum__OK_Error.OK)
                {
                    FULL_APP_READY_Keys_data = true;
                }
                return retval;
            }
            catch (Exception ex)
            {
                _toastService.ShowToast("CHYBA", ex.Message);
#if !DEVEL
                Sentry.SentrySdk.CaptureException(ex);
#endif
                return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = ex.Message };
            }
        }

        public async Task<ReturnValues.ReturnValue__OK_Error> InitializeAsync_GlobalData(bool bUSE_OFFLINE_DATA, string OnSuccesNAvigateTo)
        {
            FULL_APP_READY_Keys_data = false;

            ReturnValues.ReturnValue__OK_Error last = null;

            try
            {
                await Task.Yield();

                var attempt = 1;
                while (attempt <= INIT_RETRY_MAX)
                {
                    if (attempt > 1)
                    {
                        var baseDelay = INIT_RETRY_DELAY_BASE; // 1500 ms
                        var delayMs = Math.Min(baseDelay.TotalMilliseconds * Math.Pow(1.6, attempt - 2), 5000);
                        await Task.Delay(TimeSpan.FromMilliseconds(delayMs));
                        await Task.Yield();
                    }

                    last = await InitializeAsync_GlobalData(bUSE_OFFLINE_DATA, attempt, OnSuccesNAvigateTo);

                    if (last.Result == ReturnValues.ResultEnum__OK_Error.OK && AppDataLoaded)
                        return last;

                    attempt++;
                }

                var msg = $"Inicializace dat se nepodařila ani po {INIT_RETRY_MAX} pokusech." +
                          (last != null && !string.IsNullOrWhiteSpace(last.Message)
                            ? $" Poslední hláška: {last.Message}"
                            : string.Empty);

                _toastService.ShowToast("CHYBA", msg);
#if !DEVEL
                Sentry.SentrySdk.CaptureMessage(msg, Sentry.SentryLevel.Info); // info pro vývojáře
#endif
                return new ReturnValues.ReturnValue__OK_Error
                {
                    Result = ReturnValues.ResultEnum__OK_Error.ERROR,
                    Message = msg
                };
            }
            catch (Exception ex)
            {
                _toastService.ShowToast("CHYBA", ex.Message);
#if !DEVEL
                Sentry.SentrySdk.CaptureException(ex);
#endif
                return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = ex.Message };
            }
        }
        public async Task<ReturnValues.ReturnValue__OK_Error> InitializeAsync_GlobalData(bool bUSE_OLD_KeysAndData, int attempt, string OnSsucessNavigateTo)
        {
            //
            // MUTEX: only single init at a time ..  CALLS to all kind of funcs that works with dictionary -> can work with 2 move threads at once
            //
            if (!await _initlock.WaitAsync(0)) // FAST-FAIL (NON-BLOCKING PATH)
            {
                // Init already running – handle this caller without blocking it.
                if (Interlocked.CompareExchange(ref _waiterCount, 1, 0) == 0)
                {
                    // FIRST FAILED CALLER: start a background waiter.
                    // When the real init finishes, this waiter will grab the lock
                    // behind the scenes and release it immediately.
                    // This guarantees that Page.Index (the waiting caller) gets
                    // its UI navigation callback.
                    try
                    {
                        await _initlock.WaitAsync(); // wait in background until current init finishes
                        return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.OK };
                    }
                    finally
                    {
                        _initlock.Release(); // free lock for real users
                        Interlocked.Exchange(ref _waiterCount, 0);
                    }
                }

                return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.OK };
            }
            try
            {
                //
                // NON BLOCKING CODE
                //  
                bool bfirstTry = true;
                NEW_KeysAndData_READY = bUSE_OLD_KeysAndData;
                while (!NEW_KeysAndData_READY) // IsDataValidAsync also download service filelist download filelist
                {
                    ReturnValues.ReturnValue__OK_Error retvaldownload = await SET_POWERUSERKEY_OR_USER_KEY_AND_DOWNLOADFilesFromWebAsync();
                    if (!bfirstTry && retvaldownload.Result == ReturnValues.ResultEnum__OK_Error.ERROR)
                    {
                        _toastService.ShowToast("CHYBA DOWNLOAD", retvaldownload.Message);
                    }
                    ReturnValues.ReturnValue__OK_Error retvalchck = await CheckAndSetAppDataReadyAsync();
                    if (!bfirstTry && retvalchck.Result == ReturnValues.ResultEnum__OK_Error.ERROR)
                    {
                        _toastService.ShowToast("CHYBA CHECK", retvalchck.Message);
                    }

                    if (!NEW_KeysAndData_READY)
                    {
                        if (!bfirstTry)
                        {
                            _toastService.ShowToast("CHYBA", $"Data aplikace nejsou připravena");
                            return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = "Data aplikace nejsou připravena" };
                        }
                        bfirstTry = false;

                        await System.Threading.Tasks.Task.Delay(2500);
                    }
                }

                MOD_APLIKACE__AppUserMode = await _secureDataService.GetAppModeAsync();
                _toastService.DEBUG_ShowToast("DEBUG", $"DONE FILE CHECK");

                //
                //  NON BLOCKING ENDED
                //
                if (!NEW_KeysAndData_READY)
                {
                    TopMenuLinks = new List<Item_LeftMenu>();
                    LEFT_MENU_LINKS = new List<Item_LeftMenu>();
                }
                else
                {
                    if (MOD_APLIKACE__AppUserMode == AppUserMode.public_user)  // email nemáme
                    {
                        NavigateToPage("activate/");
                    }

                    short iActBit = 33;
                    ItemLoader itemLoader = new ItemLoader(_pathService);

                    // LOAD CUSTOMER MSIT and JSON APSSETTINGS
                    ReturnValues.ReturnValue_Property__OK_Error<AppSettingsJSON> retvaldata = await itemLoader.ONLINE_LoadItemFromFileAsync<AppSettingsJSON>("welrovel_appsettings_all.json", ONLINE_or_WASM, this);
                    if (retvaldata == null) { return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = "Nepodařilo se načíst nastavení aplikace." }; }
                    if (retvaldata.OkObject == null) { return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = "Nepodařilo se načíst nastavení aplikace." }; }
                    AppSettingsJSON appsettingsvar = retvaldata.OkObject;
                    this.appSettingsJSON = retvaldata.OkObject;
                    _Page_WelrovelCzechGold_State.InfoRow1 = appsettingsvar.OUTPUT_POHODA_PLstromNovCzGold1;
                    _Page_WelrovelCzechGold_State.InfoRow2 = appsettingsvar.OUTPUT_POHODA_PLstromNovCzGold2;
                    _Page_OchranaRostlin_State.InfoRow1 = appsettingsvar.OUTPUT_POHODA_PLstromOchrRostlin1;
                    _Page_OchranaRostlin_State.InfoRow2 = appsettingsvar.OUTPUT_POHODA_PLstromOchrRostlin2;
                    _Page_Balicky_State.InfoRow1 = appsettingsvar.OUTPUT_POHODA_PLstromBalProd1;
                    _Page_Balicky_State.InfoRow2 = appsettingsvar.OUTPUT_POHODA_PLstromBalProd2;
                    _Page_Hnojiva_State.InfoRow1 = appsettingsvar.OUTPUT_POHODA_PLstromHnojiva1;
                    _Page_Hnojiva_State.InfoRow2 = appsettingsvar.OUTPUT_POHODA_PLstromHnojiva2;
                    _Page_Biostimulanty_State.InfoRow1 = appsettingsvar.OUTPUT_POHODA_PLstromBiostim1;
                    _Page_Biostimulanty_State.InfoRow2 = appsettingsvar.OUTPUT_POHODA_PLstromBiostim2;
                    _Page_Osiva_State.InfoRow1 = appsettingsvar.OUTPUT_POHODA_PLstromOsiva1;
                    _Page_Osiva_State.InfoRow2 = appsettingsvar.OUTPUT_POHODA_PLstromOsiva2;
                    _Page_Komodity_State.InfoRow1 = appsettingsvar.OUTPUT_POHODA_PLstromKomodity1;
                    _Page_Komodity_State.InfoRow2 = appsettingsvar.OUTPUT_POHODA_PLstromKomodity2;
                    _Page_DlePouziti_State.InfoRow1 = appsettingsvar.OUTPUT_POHODA_PLstromDlePouziti1;
                    _Page_DlePouziti_State.InfoRow2 = appsettingsvar.OUTPUT_POHODA_PLstromDlePouziti2;
                    _Page_Novinky_State.InfoRow1 = appsettingsvar.OUTPUT_POHODA_PLstromAktualne1;
                    _Page_Novinky_State.InfoRow2 = appsettingsvar.OUTPUT_POHODA_PLstromAktualne2;
                    _Page_Doporucujeme_State.InfoRow1 = appsettingsvar.OUTPUT_POHODA_PLstromDoporuc1;
                    _Page_Doporucujeme_State.InfoRow2 = appsettingsvar.OUTPUT_POHODA_PLstromDoporuc2;
                    _Page_Akce_State.InfoRow1 = appsettingsvar.OUTPUT_POHODA_PLstromAkce1;
                    _Page_Akce_State.InfoRow2 = appsettingsvar.OUTPUT_POHODA_PLstromAkce2;
                    _Page_ObjednavkaPoptavkaNabidka_State.InfoRow1 = appsettingsvar.OUTPUT_POHODA_PLstromObjPopt1;
                    _Page_ObjednavkaPoptavkaNabidka_State.InfoRow2 = appsettingsvar.OUTPUT_POHODA_PLstromObjPopt2;
                    _Page_Faktury_State.InfoRow1 = appsettingsvar.OUTPUT_POHODA_PLstromFaktury1;
                    _Page_Faktury_State.InfoRow2 = appsettingsvar.OUTPUT_POHODA_PLstromFaktury2;
                    _Page_Objednavky_State.InfoRow1 = appsettingsvar.OUTPUT_POHODA_PLstromSeznamObjednavek1;
                    _Page_Objednavky_State.InfoRow2 = appsettingsvar.OUTPUT_POHODA_PLstromSeznamObjednavek2;
                    _Page_Poptavky_State.InfoRow1 = appsettingsvar.OUTPUT_POHODA_PLstromSeznamPoptavek1;
                    _Page_Poptavky_State.InfoRow2 = appsettingsvar.OUTPUT_POHODA_PLstromSeznamPoptavek2;
                    _Page_MojeFirma_State.InfoRow1 = appsettingsvar.OUTPUT_POHODA_PLstromKontakt1;
                    _Page_MojeFirma_State.InfoRow2 = appsettingsvar.OUTPUT_POHODA_PLstromKontakt2;
                    _Page_WelrovelCzech_State.InfoRow1 = appsettingsvar.OUTPUT_POHODA_PLstromWelrovelCzech1;
                    _Page_WelrovelCzech_State.InfoRow2 = appsettingsvar.OUTPUT_POHODA_PLstromWelrovelCzech2;

                    //
                    // LOAD OZNACENI - referenční data pro ostatní + další vazební
                    //
                    //  PAGE LOADING BACKGROUND
                    if (IsKeyLoaded("welrovel_oznaceni_all.json"))
                    {
                        _toastService.DEBUG_ShowToast("DEBUG", $"Vynechávám Označení, aktuálně mám: {OznaceniItems.Count}");
                    }
                    else
                    {
                        string sKEY = RECEIVED_LOCAL_DATA_KEYS["welrovel_oznaceni_all.json"];
                        _toastService.DEBUG_ShowToast("DEBUG", $"START Load oznaceni");
                        List<OznaceniItem> objetemList2 = await itemLoader.ONLINE_LoadItemsFromFilePLAINAsync<OznaceniItem, OznaceniItemJSON>(
                                                "welrovel_oznaceni_all.json", ONLINE_or_WASM,
                                                this,
                                                item => new OznaceniItem(item));
                        if (objetemList2 == null) { return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = "Nepodařilo se načíst označení." }; }
                        OznaceniItems = new ObservableCollection<OznaceniItem>(objetemList2);
                        _toastService.DEBUG_ShowToast("DEBUG", $"DONE Load oznaceni: {objetemList2.Count}");

                        LOADED_LOCAL_DATA_KEYS["welrovel_oznaceni_all.json"] = sKEY;
                    }


                    //
                    // LOAD POUZITI - referenční data pro ostatní + další vazební
                    //
                    //  PAGE LOADING BACKGROUND
                    if (IsKeyLoaded("welrovel_pouziti_all.json"))
                    {
                        _toastService.DEBUG_ShowToast("DEBUG", $"Vynechávám Použití, aktuálně mám: {PouzitiItems.Count}");
                    }
                    else
                    {
                        string sKEY = RECEIVED_LOCAL_DATA_KEYS["welrovel_pouziti_all.json"];

                        List<PouzitiItem> objetemList3 = await itemLoader.ONLINE_LoadItemsFromFilePLAINAsync<PouzitiItem, PouzitiItemJSON>(
                                               "welrovel_pouziti_all.json", ONLINE_or_WASM,
                                               this,
                                               item => new PouzitiItem(item));
                        if (objetemList3 == null) { return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = "Nepodařilo se načíst použití." }; }
                        PouzitiItems = new ObservableCollection<PouzitiItem>(objetemList3);
                        _toastService.DEBUG_ShowToast("DEBUG", $"DONE Load pouziti: {objetemList3.Count}");
                       
                        LOADED_LOCAL_DATA_KEYS["welrovel_pouziti_all.json"] = sKEY;
                    }


                    BuildFastIndexes();

                    //
                    // LOAD UCINNE LATKY - referenční data pro ostatní + další vazební
                    //
                    var retvalobjectuci = await itemLoader.ONLINE_LoadItemsFromFileAsync<UcinnaLatkaItem, UcinnaLatkaItemJSON>("welrovel_ucinnelatky_all.json", iActBit, ONLINE_or_WASM,
                                                    this,
                                                    (bitCount, bitPosition, item) => new UcinnaLatkaItem(bitCount, bitPosition, item));
                    UcinnaLatkaItems = retvalobjectuci.Item1;
                    iActBit = retvalobjectuci.Item2;
                    _toastService.DEBUG_ShowToast("DEBUG", $"DONE Load ucinne latky: {retvalobjectuci.Item1.Count}");

                    //
                    // LOAD DRZITELE POVOLENI - referenční data pro ostatní + další vazební
                    //
                    var retvalobjectdrzitel = await itemLoader.ONLINE_LoadItemsFromFileAsync<DrzitelPovoleniItem, DrzitelPovoleniItemJSON>("welrovel_drzitelpovoleni_all.json", iActBit, ONLINE_or_WASM,
                                            this,
                                            (bitCount, bitPosition, item) => new DrzitelPovoleniItem(bitCount, bitPosition, item));
                    DrzitelPovoleniItems = retvalobjectdrzitel.Item1;
                    iActBit = retvalobjectdrzitel.Item2;
                    _toastService.DEBUG_ShowToast("DEBUG", $"DONE Load drzitel povoleni: {DrzitelPovoleniItems.Count}");

                    //
                    // LOAD VYROBCE - referenční data pro ostatní + další vazební
                    //
                    var retvalobjectvyrobce = await itemLoader.ONLINE_LoadItemsFromFileAsync<VyrobceItem, VyrobceItemJSON>("welrovel_vyrobce_all.json", iActBit, ONLINE_or_WASM,
                                            this,
                                            (bitCount, bitPosition, item) => new VyrobceItem(bitCount, bitPosition, item));
                    VyrobceItems = retvalobjectvyrobce.Item1;
                    iActBit = retvalobjectvyrobce.Item2;
                    _toastService.DEBUG_ShowToast("DEBUG", $"DONE Load vyrobce: {VyrobceItems.Count}");

                    //
                    // LOAD ROZHODNUTI - referenční data pro ostatní + další vazební
                    //
                    var retvalobjectrozhd = await itemLoader.ONLINE_LoadItemsFromFileAsync<RozhodnutiItem, RozhodnutiItemJSON>("welrovel_rozhodnuti_all.json", iActBit, ONLINE_or_WASM,
                                            this,
                                            (bitCount, bitPosition, item) => new RozhodnutiItem(bitCount, bitPosition, item));
                    RozhodnutiItems = retvalobjectrozhd.Item1;
                    iActBit = retvalobjectrozhd.Item2;
                    _toastService.DEBUG_ShowToast("DEBUG", $"DONE Load vyrobce: {retvalobjectrozhd.Item1.Count}");

                    //
                    // LOAD FORMA PRIPRAVKU - referenční data pro ostatní + další vazební
                    //
                    var retvalobjectforma = await itemLoader.ONLINE_LoadItemsFromFileAsync<FormaItem, FormaItemJSON>("welrovel_forma_all.json", iActBit, ONLINE_or_WASM,
                                            this,
                                            (bitCount, bitPosition, item) => new FormaItem(bitCount, bitPosition, item));
                    FormaItems = retvalobjectforma.Item1;
                    iActBit = retvalobjectforma.Item2;
                    _toastService.DEBUG_ShowToast("DEBUG", $"DONE Load forma: {retvalobjectforma.Item1.Count}");

                    //
                    // LOAD BIOLOGICKE FUNKCE - referenční data pro ostatní + další vazební
                    //
                    var retvalobjectbiolfcn = await itemLoader.ONLINE_LoadItemsFromFileAsync<BiologickaFunkceItem, BiologickaFunkceItemJSON>("welrovel_biologickefunkce_all.json", iActBit, ONLINE_or_WASM,
                                            this,
                                            (bitCount, bitPosition, item) => new BiologickaFunkceItem(bitCount, bitPosition, item));
                    BiologickaFunkceItems = retvalobjectbiolfcn.Item1;
                    iActBit = retvalobjectbiolfcn.Item2;
                    _toastService.DEBUG_ShowToast("DEBUG", $"DONE Load biologivka funkce: {retvalobjectbiolfcn.Item1.Count}");
                    //
                    // MENU ITEMS Left and TOP
                    //
                    await InitTopMenuLinks();
                    await InitLeftMenuItems();
                    _toastService.DEBUG_ShowToast("DEBUG", $"menu init done");
                    //
                    // LOAD PRODUCTS and UPDATE WITH PRICES
                    //
                    IsOrderInquiryOfferSaveEnabled = false; // building products and prices must not save over the stored basket; LoadState below switches it back on
                    string sKeyAllProdsName = MOD_APLIKACE__AppUserMode == AppUserMode.admin_user ? "welrovel_produkty_poweruser.json" : "welrovel_produkty_all.json";

                    var retvalobjectprods = await itemLoader.ONLINE_LoadItemsFromFileAsync<ProductItem, ProductItemJSON>(sKeyAllProdsName, iActBit, ONLINE_or_WASM,
                                                    (bitCount, bitPosition, globalData, item, pageState) => new ProductItem(bitCount, bitPosition, globalData, item, pageState),
                                                    this, _Page_ObjednavkaPoptavkaNabidka_State);

                    _toastService.DEBUG_ShowToast("DEBUG", $"DONE Load items: {retvalobjectprods.Item1.Count}");
                    iActBit = retvalobjectprods.Item2;
                    var tmpProductList = retvalobjectprods.Item1;
                   
                    // take care of doublicates by key Katalog and if matches select the one with higher BitCount
                    DedupHelpers.RemoveDuplicatesByCatalog_LINEAR(tmpProductList, p => p.Katalog, p => p.POHODA_ProductID);

                    Products = new ObservableCollection<ProductItem>(tmpProductList);
                    //
                    // LOAD ENDUSER
                    //
                    if (MOD_APLIKACE__AppUserMode == AppUserMode.basic_user)
                    {
                        ReturnValues.ReturnValue_Property__OK_Error<List<CompanyItemJSON>> retvaluser = await itemLoader.ONLINE_LoadJsonDataOBJECT_Async<List<CompanyItemJSON>>(UserDataKey, ONLINE_or_WASM, this);
                        _toastService.DEBUG_ShowToast("DEBUG", $"DONE Load ENDUSER data FIREM: {retvaluser.OkObject?.Count.ToString() ?? "-null-"}");
                        if (retvaluser.Result == ReturnValues.ResultEnum__OK_Error.OK)
                        {
                            if (retvaluser.OkObject.Count < 1)
                            {
                                _toastService.ShowToast("CHYBA", "Nelze načíst data firem");
                            }
                            else
                            {
                                UserItem userpom = new() { Email = retvaluser.OkObject[0].OUTPUT_POHODA_Email, USER_KEY = retvaluser.OkObject[0].OUTPUT_POHODA_USER_KEY };
                                this.ACTIVE_UserItem = userpom;
                                if (retvaluser.OkObject.Count == 1)
                                {
                                    UpdatePrices(Products, retvaluser.OkObject[0].OUTPUT_POHODA_Prices);
                                    CompanyItem comp = new CompanyItem(retvaluser.OkObject[0], false, this);
                                    this.ACTIVE_CompanyItem = comp;
                                }
                                else if (retvaluser.OkObject.Count > 1) // COMPANIES 1+
                                {
                                    var ret = U.GetListOfCompaniesFrom_UserItemJSON(retvaluser.OkObject, this.ACTIVE_CompanyItem?.POHODA_CUSTOMER_ID ?? null, this);
                                    var companyitemssss = ret.CompaniesInList;
                                    var currentcompany = ret.activeCompany;
                                    this.COMPANIES_LIST = companyitemssss;
                                    UpdatePrices(Products, currentcompany.OUTPUT_POHODA_Prices);
                                    var temppomOld = ACTIVE_CompanyItem?.POHODA_CUSTOMER_ID;
                                    int temppomNew = currentcompany.POHODA_CUSTOMER_ID;
                                    bool bDiffrentCompany = (temppomOld != null && temppomOld == temppomNew);
                                    this.ACTIVE_CompanyItem = currentcompany;
                                    if (!bDiffrentCompany)
                                    {
                                        NavigateToPage("poweruser/");
                                    }
                                    else
                                    {
                                        NavigateToPage(OnSsucessNavigateTo);
                                    }
                                }
                                if (OnSsucessNavigateTo == "/poptavky/") { _Page_Poptavky_State.LIST_Items = new ObservableCollection<PoptavkaItem>(ACTIVE_CompanyItem.Poptavky); if (PoptavkaVirtualExists) CreateVirtualPoptavka(); }
                                if (OnSsucessNavigateTo == "/objednavky/") { _Page_Objednavky_State.LIST_Items = new ObservableCollection<ObjednavkaItem>(ACTIVE_CompanyItem.Objednavky); if (ObjednavkaVirtualExists) CreateVirtualObjednavka(); }
                            }
                        }
                        else
                        {
                            _toastService.ShowToast("CHYBA", $"Nelze načíst data {UserDataKey}");
                        }
                    }
                    //
                    // LOAD ALl ADMIN
                    //

                    if (MOD_APLIKACE__AppUserMode == AppUserMode.admin_user)
                    {
                        List<PowerUserItem> objetemList3 = await itemLoader.ONLINE_LoadItemsFromFilePLAINAsync<PowerUserItem, PowerUserItemJSON>(
                                               "welrovel_powerusers_admin.json", ONLINE_or_WASM,
                                               this,
                                               item => new PowerUserItem(item));  // POZOR jen identity, neobsahuje firmy
                        this.PowerUsers = objetemList3;
                        _toastService.DEBUG_ShowToast("DEBUG", $"DONE Load POWERUSER data count: {objetemList3.Count}");
                    }

                    if (MOD_APLIKACE__AppUserMode == AppUserMode.admin_user)
                    {
                        //
                        // LOAD ALl ADMIN
                        //
                        List<CompanyItem> objetemList3 = await itemLoader.ONLINE_LoadItemsFromFilePLAINAsync<CompanyItem, CompanyItemJSON>(
                                               "welrovel_users_admin.json", ONLINE_or_WASM,
                                               this,
                                               item => new CompanyItem(item, false, this));
                        _toastService.DEBUG_ShowToast("DEBUG", $"DONE Load ADMINUSER data count: {objetemList3.Count}");
                        COMPANIES_LIST = new ObservableCollection<CompanyItem>(objetemList3);  // COMPANIES 1+
                        
                    }
                    // pokud je to power user: poweruser json, jeho firmy a ceny zvolené firmy
                    else if (MOD_APLIKACE__AppUserMode == AppUserMode.power_user)
                    {
                        ReturnValues.ReturnValue_Property__OK_Error<PowerUserItemJSON> ret1 = await itemLoader.ONLINE_LoadJsonDataOBJECT_Async<PowerUserItemJSON>(PowerUserDataKey, ONLINE_or_WASM, this);
                        _toastService.DEBUG_ShowToast("DEBUG", $"DONE Load POWERUSER data : {ret1.OkObject?.OUTPUT_POHODA_Name ?? "-null-"} ");
                        if (ret1.Result == ReturnValues.ResultEnum__OK_Error.ERROR)
                        {
                            _toastService.ShowToast("CHYBA", $"power_user data: " + ret1.Message);
                            Sentry.SentrySdk.CaptureMessage(ret1.Message, Sentry.SentryLevel.Info);
                            return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = ret1.Message };
                        }
                        PowerUserItemJSON poweruserjson = ret1.OkObject;
                        this.COMPANIES_LIST = U.GetListOfCompaniesFromPowerUserItemJSON(poweruserjson, this);  // COMPANIES 1+
                        this.ACTIVE_PowerUserItem = new PowerUserItem(poweruserjson);

                        if (!string.IsNullOrEmpty(CompanyDataKey))
                        {
                            ReturnValues.ReturnValue_Property__OK_Error<CompanyItemJSON> retval = await itemLoader.ONLINE_LoadJsonDataOBJECT_Async<CompanyItemJSON>(CompanyDataKey, ONLINE_or_WASM, this);
                            _toastService.DEBUG_ShowToast("DEBUG", $"DONE Load PREPINAM FIRMU : {retval.OkObject?.OUTPUT_POHODA_Firma ?? "-null-"} ");
                            if (retval.Result == ReturnValues.ResultEnum__OK_Error.ERROR)
                            {
                                _toastService.ShowToast("CHYBA", retval.Message);
                                Sentry.SentrySdk.CaptureMessage(retval.Message, Sentry.SentryLevel.Info);
                                return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = retval.Message };
                            }
                            UpdatePrices(Products, retval.OkObject.OUTPUT_POHODA_Prices);
                            ACTIVE_CompanyItem = new CompanyItem(retval.OkObject, false, this);
                            if (OnSsucessNavigateTo == "/poptavky/")
                            {
                                _Page_Poptavky_State.LIST_Items = new ObservableCollection<PoptavkaItem>(ACTIVE_CompanyItem.Poptavky);
                                if (PoptavkaVirtualExists == true)
                                {
                                    CreateVirtualPoptavka();
                                }
                            }
                            if (OnSsucessNavigateTo == "/objednavky/")
                            {
                                _Page_Objednavky_State.LIST_Items = new ObservableCollection<ObjednavkaItem>(ACTIVE_CompanyItem.Objednavky);
                                if (ObjednavkaVirtualExists == true)
                                {
                                    CreateVirtualObjednavka();
                                }
                            }

                            NavigateToPage(OnSsucessNavigateTo);
                        }
                    }
                    //
                    // CONNECT PARTS
                    //

                    foreach (var p in this.Products)
                    {
                        p.NaplnKomponenty(this.Products);
                    }
                    _toastService.DEBUG_ShowToast("DEBUG", $"komponenty OK");
                    //
                    // LOAD ORDER if any
                    StoreDataService.OBJEDNAVKAPOPTAVKA_LoadState(this, _Page_ObjednavkaPoptavkaNabidka_State);
                    _toastService.DEBUG_ShowToast("DEBUG", $"LOAD ORDER OK");
                }  // NEW_KeysAndData_READY

                this.AppDataLoaded = true;
                return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.OK };

            }
            catch (Exception ex)
            {
                _toastService.ShowToast("CHYBA", ex.Message);
#if !DEVEL
                Sentry.SentrySdk.CaptureException(ex);
#endif
                return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = ex.Message };
            }
            finally
            {
                _initlock.Release();
            }
        }

        private bool IsKeyLoaded(string sKEY)
        {
            bool bKeyLoaded = false;
            if (LOADED_LOCAL_DATA_KEYS.TryGetValue(sKEY, out string? sKEY_LOADED)
               && RECEIVED_LOCAL_DATA_KEYS.TryGetValue(sKEY, out string? sKEY_RECEIVED) && !string.IsNullOrWhiteSpace(sKEY_LOADED) && sKEY_LOADED == sKEY_RECEIVED)
            {
                bKeyLoaded = true; // tak už mám data
            }
            return bKeyLoaded;
        }
        public void UpdatePrices(ObservableCollection<ProductItem>? products, List<CenyItemJSON>? cenyItems)
        {
            if (products == null || products.Count == 0)
            {
                HasAkcniCeny = false;
                return;
            }

            if (cenyItems == null || cenyItems.Count == 0)
            {
                foreach (var productItem in products)
                {
                    productItem.BitFilterUnlimited.Set(27, false); // maybe bit position has changed
                    if (productItem.MojeCena != productItem.Cena)
                    {
                        if (productItem.OBJEDNAVKAPOPTAVKA_pozadovana_cena == productItem.MojeCena) // pokud nezadal novou pozadovanou
                        {
                            productItem.OBJEDNAVKAPOPTAVKA_pozadovana_cena = productItem.Cena;
                        }
                        productItem.MojeCena = productItem.Cena;
                    }
                }
                HasAkcniCeny = false;
                return;
            }

            var map = new Dictionary<string, decimal>(StringComparer.Ordinal);
            foreach (var ci in cenyItems)
            {
                if (!string.IsNullOrWhiteSpace(ci.OUTPUT_POHODA_ProductID) &&
                    decimal.TryParse(ci.OUTPUT_POHODA_Cena,
                                     NumberStyles.Any,
                                     CultureInfo.InvariantCulture,
                                     out var price))
                {
                    map[ci.OUTPUT_POHODA_ProductID] = price;
                }
            }

            bool applied = false;

            foreach (var productItem in products)
            {
                if (productItem == null)
                    continue;

                if (map.TryGetValue(productItem.POHODA_ProductID, out var newPrice))
                {
                    if (productItem.OBJEDNAVKAPOPTAVKA_pozadovana_cena == productItem.MojeCena) // pokud nezadal novou pozadovanou
                        productItem.OBJEDNAVKAPOPTAVKA_pozadovana_cena = newPrice; // tak mu updatuj

                    productItem.MojeCena = newPrice;
                    productItem.BitFilterUnlimited.Set(27, true);
                    applied = true;
                }
                else
                {
                    productItem.BitFilterUnlimited.Set(27, false);
                    if (productItem.MojeCena != productItem.Cena)
                    {
                        if (productItem.OBJEDNAVKAPOPTAVKA_pozadovana_cena == productItem.MojeCena) // pokud nezadal novou pozadovanou
                        {
                            productItem.OBJEDNAVKAPOPTAVKA_pozadovana_cena = productItem.Cena;
                        }
                        productItem.MojeCena = productItem.Cena;
                    }
                }
            }

            HasAkcniCeny = applied;
        }

        Item_LeftMenu CreateSub(string text, string parentUrl, int subBit, int parentBit)
        {
            var item = new Item_LeftMenu(
                2048, subBit,
                text,
                parentUrl,
                "bi-dot",   // tečka u podpoložek
                TargetAudience.all,
                FilterState.Hidden,
                FilterState.Hidden,
                FilterState.Hidden,
                FilterState.Hidden,
                FilterState.Hidden
            );

            // připojí bit položky a bit nadřazené položky
            item.UrlParams ??= new();
            item.UrlParams["bit"] = subBit.ToString();
            item.UrlParams["parent"] = parentBit.ToString();

            return item;
        }

        private Task InitLeftMenuItems()
        {
            LEFT_MENU_LINKS = new List<Item_LeftMenu>
            {
                new Item_LeftMenu(2048, 2,"Agrochemie", "ochranarostlin/", "bi-list-02-left-menu", TargetAudience.all, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden) { UrlParams = new() { ["bit"] = "2" } },
                CreateSub("Biopreparáty", "ochranarostlin/01/",3,2),
                CreateSub("Fungicidy", "ochranarostlin/02/",4,2),
                CreateSub("Herbicidy", "ochranarostlin/03/",5,2),
                CreateSub("Insekticidy", "ochranarostlin/04/",6,2),
                CreateSub("Moluskocidy", "ochranarostlin/05/",7,2),
                CreateSub("Mořidla", "ochranarostlin/06/",8,2),
                CreateSub("Pomocné přípravky", "ochranarostlin/07/",9,2),
                CreateSub("Rodenticidy", "ochranarostlin/08/",10,2),
                CreateSub("Regulátory růstu", "ochranarostlin/09/",11,2),
                CreateSub("Smáčedla", "ochranarostlin/10/",12,2),

                new Item_LeftMenu(2048,13, "Agrochemie balíčky", "balicky/", "bi-list-03-left-menu", TargetAudience.all, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden) { UrlParams = new() { ["bit"] = "13" } },

                new Item_LeftMenu(2048,14, "Hnojiva", "hnojiva/", "bi-list-04-left-menu", TargetAudience.all, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden) { UrlParams = new() { ["bit"] = "14" } },
                CreateSub("Listová", "hnojiva/01/",15,14),
                CreateSub("Minerální", "hnojiva/02/",16,14),
                new Item_LeftMenu(2048,17, "Speciální produkty", "biostimulanty/", "bi-list-05-left-menu", TargetAudience.all, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden) { UrlParams = new() { ["bit"] = "17" } },
                CreateSub("Green On", "biostimulanty/01/",18,17),
                CreateSub("Afepasa", "biostimulanty/02/",19,17),
                CreateSub("AgriTecno", "biostimulanty/03/",20,17),
                new Item_LeftMenu(2048,21, "Osiva", "osiva/", "bi-list-06-left-menu", TargetAudience.all, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden) { UrlParams = new() { ["bit"] = "21" } },
                CreateSub("Kukuřice", "osiva/01/", 22, 21),
                CreateSub("Slunečnice", "osiva/02/", 23, 21),
                CreateSub("Řepka ozimá", "osiva/03/", 24, 21),
                CreateSub("Soja", "osiva/04/", 25, 21),
                new Item_LeftMenu(2048,26, "Komodity", "komodity/", "bi-list-07-left-menu", TargetAudience.all, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden) { UrlParams = new() { ["bit"] = "26" } },
                // user/power user
                new Item_LeftMenu(2048,0, "Zákazníci", "poweruser/", "bi-list-02-left-menu", TargetAudience.power_user_or_admin_or_user_with_more_companies, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden) { UrlParams = new() { ["bit"] = "0" } },
                new Item_LeftMenu(2048,0,"Objednávky", "/objednavky/", "bi-list-02-left-menu", TargetAudience.basic_admin_or_power_user, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden) { UrlParams = new() { ["bit"] = "31" } },
                new Item_LeftMenu(2048,29, "Poptávky", "/poptavky/", "bi-list-02-left-menu", TargetAudience.basic_admin_or_power_user, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden) { UrlParams = new() { ["bit"] = "32" } },
                new Item_LeftMenu(2048,29, "Faktury", "/faktury/", "bi-list-02-left-menu", TargetAudience.basic_admin_or_power_user, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden) { UrlParams = new() { ["bit"] = "33" } },
                new Item_LeftMenu(2048,29, "Kontakt", "company-info/", "bi-list-02-left-menu", TargetAudience.basic_admin_or_power_user, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden) { UrlParams = new() { ["bit"] = "34" } }
            };
            return Task.CompletedTask;
        }
        int _RATIO_MainContent = 100;
        public int RATIO_MainContent
        {
            get { return _RATIO_MainContent; }
            set
            {
                if (_RATIO_MainContent != value)
                {
                    _RATIO_MainContent = value;
                    OnPropertyChanged(nameof(RATIO_MainContent));
                }
            }
        }
        int _currentWidth = 0;
        public int currentWidth
        {
            get
            {
                return _currentWidth;
            }
            set
            {
                if (_currentWidth != value)
                {
                    _currentWidth = value;
                    OnPropertyChanged(nameof(currentWidth));
                }
            }
        }
        int _currentHeight = -1;
        public int currentHeight
        {
            get
            {
                return _currentHeight;
            }
            set
            {
                if (_currentHeight != value)
                {
                    _currentHeight = value;
                    OnPropertyChanged(nameof(currentHeight));
                }
            }
        }

        public AppSettingsJSON? appSettingsJSON { get; set; } = null;

        private Task InitTopMenuLinks()
        {
            TopMenuLinks = new List<Item_LeftMenu>
            {
                new Item_LeftMenu(2048, 0,"Novinky", "/aktualne", "", TargetAudience.basic_admin_or_power_user, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden),
                new Item_LeftMenu(2048,1, "Welrovel Gold výhradně", "novumczechgold/", "bi-list-01-left-menu", TargetAudience.all, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden),
                new Item_LeftMenu(2048,30, "Welrovel doporučuje", "/doporucujeme/", "", TargetAudience.all, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden),
                new Item_LeftMenu(2048,0 ,"Akce", "akce/", "", TargetAudience.basic_admin_or_power_user, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden),
                new Item_LeftMenu(2048,0 ,"Welrovel web", "https://www.agro-shop.example", "", TargetAudience.all, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden),
                new Item_LeftMenu(2048,0 ,"Chat", "novumczech-chat/", "", TargetAudience.power_user_or_admin, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden),
                new Item_LeftMenu(2048,0 ,"Košík", "/objednavka/", "", TargetAudience.all, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden, FilterState.Hidden)
            };
            return Task.CompletedTask;
        }
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler? PropertyChanged;

        bool _appReady = false;
        public bool FULL_APP_READY_Keys_data
        {
            get
            {
                return _appReady;
            }
            set
            {
                if (_appReady != value)
                {
                    _appReady = value;
                    OnPropertyChanged(nameof(FULL_APP_READY_Keys_data));
                }
                UPDATE_DIALOG_VISIBLE = !_appReady;
            }
        }

        bool _UPDATE_DIALOG_VISIBLE = false;
        public bool UPDATE_DIALOG_VISIBLE
        {
            get
            {
                return _UPDATE_DIALOG_VISIBLE;
            }
            set
            {
                if (_UPDATE_DIALOG_VISIBLE != value)
                {
                    _UPDATE_DIALOG_VISIBLE = value;
                    OnPropertyChanged(nameof(UPDATE_DIALOG_VISIBLE));
                }
                NotifyStateChanged();
            }
        }
        public event Action UPDATE_DIALOG_VISIBLEChange;
        private void NotifyStateChanged() => UPDATE_DIALOG_VISIBLEChange?.Invoke();
        public void ShowDialog()
        {
            UPDATE_DIALOG_VISIBLE = true;
        }

        public void HideDialog()
        {
            UPDATE_DIALOG_VISIBLE = false;
        }

        private AppReadyType _appReadyType = AppReadyType.AKTUALIZACE_DAT;
        public AppReadyType AppReadyType
        {
            get
            {
                return _appReadyType;
            }
            set
            {
                if (_appReadyType != value)
                {
                    _appReadyType = value;
                    OnPropertyChanged(nameof(AppReadyType));
                }
            }
        }

        public CompanyItem? ACTIVE_CompanyItem { get; set; }

        public UserItem? ACTIVE_UserItem { get; set; }
        public PowerUserItem? ACTIVE_PowerUserItem { get; set; }

        public async Task<(bool Success, byte[]? Data, string? ErrorMessage)> DownloadFileFromWeb_WITHMD5_BytesAsync(string webKey)
        {
            try
            {
                var fileBytes = await _httpClient.GetByteArrayAsync("/api/files/" + webKey);
                return (true, fileBytes, null);
            }
            catch (Exception ex)
            {
                return (false, null, ex.Message); // chyba HTTP
            }
        }

        bool _IsHighlighted = true;

        public bool IsHighlighted
        {
            get
            {
                return _IsHighlighted;
            }
            set
            {
                if (_IsHighlighted != value)
                {
                    _IsHighlighted = value;
                    OnPropertyChanged(nameof(IsHighlighted));
                }
            }
        }


        public ReturnValues.ReturnValue_Property__OK_Error<OBJEDNAVKAPOPTAVKA_SEND_State> GetActualOrderJSON_TOSEND()
        {
            return GetActualOrderJSON_TOSEND(OrderStatus.newOrder);
        }

        public ReturnValues.ReturnValue_Property__OK_Error<OBJEDNAVKAPOPTAVKA_SEND_State> GetActualOrderJSON_TOSEND(OrderStatus status)
        {
            try
            {
                var productDetails = Products
                        .Where(p => p.OBJEDNAVKAPOPTAVKA_Objednat > 0 || p.OBJEDNAVKAPOPTAVKA_Nabidnout > 0)
                        .ToDictionary(
                                p => p.Katalog, // Klíč jako string
                                p => new OBJEDNAVKAPOPTAVKA_SEND_ProductDetails
                                {
                                    OBJEDNAVKAPOPTAVKA_ID_Produktu_POHODA = p.POHODA_ProductID,
                                    OBJEDNAVKAPOPTAVKA_KOD_Produktu_POHODA = p.Katalog,
                                    OBJEDNAVKAPOPTAVKA_popis = p.KomponentaDisplayText, // Kombinace katalog+jméno
                                    OBJEDNAVKAPOPTAVKA_moje_cena = (p.OBJEDNAVKAPOPTAVKA_Objednat <= 0) ? null : p.MojeCena,
                                    OBJEDNAVKAPOPTAVKA_Objednat = p.OBJEDNAVKAPOPTAVKA_Objednat,
                                    OBJEDNAVKAPOPTAVKA_pozadovana_cena = (p.OBJEDNAVKAPOPTAVKA_pozadovana_cena == p.MojeCena) ? null : p.OBJEDNAVKAPOPTAVKA_pozadovana_cena,
                                    OBJEDNAVKAPOPTAVKA_pozadovana_sleva = (p.OBJEDNAVKAPOPTAVKA_pozadovana_sleva == 0) ? null : p.OBJEDNAVKAPOPTAVKA_pozadovana_sleva,
                                    OBJEDNAVKAPOPTAVKA_prodejni_moje_cena = (p.OBJEDNAVKAPOPTAVKA_Nabidnout <= 0) ? null : p.CenaNakup,
                                    OBJEDNAVKAPOPTAVKA_Nabidnout = p.OBJEDNAVKAPOPTAVKA_Nabidnout,
                                    OBJEDNAVKAPOPTAVKA_nabizena_cena = (p.OBJEDNAVKAPOPTAVKA_nabizena_cena == 0) ? null : p.OBJEDNAVKAPOPTAVKA_nabizena_cena,
                                    OBJEDNAVKAPOPTAVKA_poznamka = p.OBJEDNAVKAPOPTAVKA_Poznamka,
                                    OBJEDNAVKAPOPTAVKA_JEDNOTKA_ZAKLADNI = p.ZAKLADNI_Jednotka,
                                    OBJEDNAVKAPOPTAVKA_JEDNOTKA_ZVOLENA = p.SELECTED_Jednotka,
                                    OBJEDNAVKAPOPTAVKA_JEDNOTKA_ZAKLADNICH_JEDNOTEK_V_JEDNOM_BALENI = p.ZAKLADNICH_JEDNOTEK_v_JEDNOM_BALENI
                                }
                        );

                var PUname = (MOD_APLIKACE__AppUserMode == AppUserMode.power_user ? this.ACTIVE_PowerUserItem?.PowerUserKey : null);
                var PUidPohoda = (MOD_APLIKACE__AppUserMode == AppUserMode.power_user ? this.ACTIVE_PowerUserItem?.POHODA_PowerUserID : null);

                var state = new OBJEDNAVKAPOPTAVKA_SEND_State
                {
                    OBJEDNAVKAPOPTAVKA_stav = status, // <- order status enum

                    OBJEDNAVKAPOPTAVKA_ID_PowerUser_POHODA = PUname,
                    OBJEDNAVKAPOPTAVKA_ID_PowerUser_Name = PUidPohoda,
                    OBJEDNAVKAPOPTAVKA_Email_PowerUser_POHODA = this.ACTIVE_PowerUserItem?.Email,
                    OBJEDNAVKAPOPTAVKA_Email_Firmy_POHODA = this.ACTIVE_CompanyItem?.Email,
                    OBJEDNAVKAPOPTAVKA_ID_Firmy_POHODA = this.ACTIVE_CompanyItem?.POHODA_CUSTOMER_ID.ToString(),

                    OBJEDNAVKAPOPTAVKA_vytvoreno = DateTime.UtcNow,

                    OBJEDNAVKAPOPTAVKA_poznamka = _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_poznamka,
                    OBJEDNAVKAPOPTAVKA_pozadovaneDatum = _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_PozadovaneDatumSplatnosti,

                    OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo = _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo,
                    OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo = _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo,
                    OBJEDNAVKAPOPTAVKA_Vyjadreni_OZ = _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniOZ,
                    OBJEDNAVKAPOPTAVKA_Vyjadreni_OZ_Interni = _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni,
                    OBJEDNAVKAPOPTAVKA_Jmeno_OZ = _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_jmenoOZ,
                    OBJEDNAVKAPOPTAVKA_Datum_OZ = _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_datumOZ,
                    OBJEDNAVKAPOPTAVKA_Vyjadreni_LOGISTIK = _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK ?? "",
                    OBJEDNAVKAPOPTAVKA_Vyjadreni_LOGISTIK_Interni = _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIKinterni ?? "",

                    OBJEDNAVKAPOPTAVKA_reference = Guid.NewGuid(),
                    ProductDetails = productDetails
                };
                return new ReturnValues.ReturnValue_Property__OK_Error<OBJEDNAVKAPOPTAVKA_SEND_State>
                {
                    Result = ReturnValues.ResultEnum__OK_Error.OK,
                    OkObject = state
                };
            }
            catch (Exception ex)
            {
#if !DEVEL
                Sentry.SentrySdk.CaptureException(ex);
#endif
                return new ReturnValues.ReturnValue_Property__OK_Error<OBJEDNAVKAPOPTAVKA_SEND_State>
                {
                    Result = ReturnValues.ResultEnum__OK_Error.ERROR,
                    Message = ex.Message
                };
            }
        }

        public NavigationManager Navigation { get; set; }

        public void NavigateToPage(string url)
        {
            if (Navigation != null)
            {
                Navigation.NavigateTo(url);
            }
            else
            {
                Console.WriteLine("NavigationManager není inicializován!");
            }
        }

        public static ProductItem? TryFindProduct(GlobalData gd, string? pohodaProductId, string? pohodaProductKod)
        {
            if (gd == null) return null;
            var list = gd.Products ?? Enumerable.Empty<ProductItem>();

            if (!string.IsNullOrWhiteSpace(pohodaProductId))
            {
                var hit = list.FirstOrDefault(p =>
                    string.Equals(p.POHODA_ProductID, pohodaProductId, StringComparison.OrdinalIgnoreCase));
                if (hit != null) return hit;
            }

            if (!string.IsNullOrWhiteSpace(pohodaProductKod))
            {
                var hit = list.FirstOrDefault(p =>
                    string.Equals(p.Katalog, pohodaProductKod, StringComparison.OrdinalIgnoreCase));
                if (hit != null) return hit;
            }

            return null;
        }

        public int PreviousPoptavkaCount { get; set; } = 0;
        bool _PoptavkaVirtual = false;
        public bool PoptavkaVirtualExists { get => _PoptavkaVirtual; set { if (_PoptavkaVirtual != value) { _PoptavkaVirtual = value; OnPropertyChanged(nameof(PoptavkaVirtualExists)); } } }
        public void CreateVirtualPoptavka()
        {

            if (PoptavkaVirtualExists == false)
            {
                PreviousPoptavkaCount = ACTIVE_CompanyItem?.Objednavky.Count ?? 0;
            }

            var novaPoptavka = new PoptavkaItem(new PoptavkaItemJSON() { OUTPUT_POHODA_POPTAVKA_ID = "-60", OUTPUT_POHODA_Cislo = "Nová" }, this);
          
            novaPoptavka.DatumVytvoreni = DateTime.Now;
            _Page_Poptavky_State.LIST_Items ??= new();
            _Page_Poptavky_State.LIST_Items.Insert(0, novaPoptavka);
          
            PoptavkaVirtualExists = true;
        }

        public int PreviousObjednavkaCount { get; set; } = 0;
        bool _ObjednavkaVirtual = false;
        public bool ObjednavkaVirtualExists { get => _ObjednavkaVirtual; set { if (_ObjednavkaVirtual != value) { _ObjednavkaVirtual = value; OnPropertyChanged(nameof(ObjednavkaVirtualExists)); } } }
        public void CreateVirtualObjednavka()
        {
            if (ObjednavkaVirtualExists == false)
            {
                PreviousPoptavkaCount = ACTIVE_CompanyItem?.Poptavky?.Count ?? 0;
            }
            var novaObjednavka = new ObjednavkaItem(new ObjednavkaItemJSON() { OUTPUT_POHODA_OBJEDNAVKA_ID = "-60", OUTPUT_POHODA_Cislo = "Nová" }, this);
           
            novaObjednavka.DatumVytvoreni = DateTime.Now;
            _Page_Objednavky_State.LIST_Items ??= new();
            _Page_Objednavky_State.LIST_Items.Insert(0, novaObjednavka);
           
            ObjednavkaVirtualExists = true;

        }

        #region ....SYNCHRO
        bool NEW_KeysAndData_READY = false;

        public async Task<ReturnValues.ReturnValue__OK_Error> CheckAndSetAppDataReadyAsync()
        {
            string? filePath = null;
            try
            {
                var oldKeys = await _secureDataService.LoadFileListAsync();

                if (oldKeys == null  || oldKeys.Count == 0)
                {
                    NEW_KeysAndData_READY = false;
                    return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = "Nemám seznam dat!" };
                }

                if (!await _secureDataService.IsDataValidAsync())
                {
                    NEW_KeysAndData_READY = false;
                    return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = "Seznam dat není platný/aktuální!" };
                }

                if (ONLINE_or_WASM)
                {
                    NEW_KeysAndData_READY = true;
                    return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.OK };
                }
                foreach (var item in oldKeys)
                {
                    string dataFolder = _pathService.getAppDataDirectory();
                    filePath = Path.Combine(dataFolder, item.Key);

                    if (!File.Exists(filePath))
                    {
                        NEW_KeysAndData_READY = false;
                        string sTmpMsg = $"Nemám soubor: " + filePath;
                        await PRITENIX.Log.L.MAsync(sTmpMsg);
#if !DEVEL
                        Sentry.SentrySdk.CaptureMessage(sTmpMsg, Sentry.SentryLevel.Info);
#endif
                        return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = sTmpMsg };
                    }

                    byte[] data = await File.ReadAllBytesAsync(filePath);
                    if (data == null)
                    {
                        NEW_KeysAndData_READY = false;
                        return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = "Nelze číst " + filePath };
                    }
                    if (SecureDataService.ComputeMd5(data) != item.Value)
                    {
                        NEW_KeysAndData_READY = false;
                        string sTmpMsg = $"Neshoduje se MD5 souboru: " + filePath;
                        await PRITENIX.Log.L.MAsync(sTmpMsg);
#if !DEVEL
                       Sentry.SentrySdk.CaptureMessage(sTmpMsg, Sentry.SentryLevel.Info);
#endif
                        return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = sTmpMsg };
                    }
                }
                NEW_KeysAndData_READY = true;
                return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.OK };
            }
            catch (Exception ex)
            {
#if !DEVEL
                Sentry.SentrySdk.CaptureException(ex);
#endif
                string sTmpMsg = $"Error during data check: {ex.Message}";
                await PRITENIX.Log.L.MAsync(sTmpMsg);
                NEW_KeysAndData_READY = false;
                return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = sTmpMsg };
            }
        }

        private async Task<ReturnValues.ReturnValue__OK_Error> DownloadFileFromWebAsync(string fileName, string md5Hash)
        {
            try
            {
                string downloadServiceUrl = $"{DownloadsHost}/api/download/downloadfile/{fileName}_{md5Hash}";
                string localFilePath = GetLocalFilePath(fileName, md5Hash);

                using HttpClient httpClient = new HttpClient();
                HttpResponseMessage response = await httpClient.GetAsync(downloadServiceUrl);
                if (response.IsSuccessStatusCode)
                {
                    if (response.Content.Headers.ContentType?.MediaType == "application/json")
                    {
                        var jsonResponse = await response.Content.ReadAsStringAsync();
                        if (jsonResponse.Contains("Soubor je aktuální"))
                        {
                            return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.OK, Message = "Soubor je aktuální." };  // Soubor je bez změny
                        }
                    }
                    else
                    {
                        byte[] fileBytes = await response.Content.ReadAsByteArrayAsync();
                        await File.WriteAllBytesAsync(localFilePath, fileBytes);
                        return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.OK };
                    }
                }
                else
                {
                    return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = $"Chyba při stahování souboru: {response.StatusCode}" };
                }
            }
            catch (Exception ex)
            {
                return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = $"Výjimka při stahování souboru: {ex.Message}" };
            }
            return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = "Neznámá chyba při stahování souboru." };
        }

        public async Task<ReturnValues.ReturnValue_Property__OK_Error<string>> GETONLINE_DownloadFileFromWebAsync(string fileName, string md5Hash)
        {
            try
            {
                string downloadServiceUrl = $"{DownloadsHost}/api/download/downloadfile/{fileName}_{md5Hash}";
                var filePath = GetLocalFilePath(fileName, md5Hash);

                using HttpClient httpClient = new HttpClient();
                HttpResponseMessage response = await httpClient.GetAsync(downloadServiceUrl);
                if (response.IsSuccessStatusCode)
                {
                    var fileString = await response.Content.ReadAsStringAsync();
                    return new ReturnValues.ReturnValue_Property__OK_Error<string>() { Result = ReturnValues.ResultEnum__OK_Error.OK, OkObject = fileString };
                }
                else
                {
                    return new ReturnValues.ReturnValue_Property__OK_Error<string>() { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = $"Chyba při stahování souboru: {response.StatusCode}" };
                }
            }
            catch (Exception ex)
            {
                return new ReturnValues.ReturnValue_Property__OK_Error<string>() { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = $"Výjimka při stahování souboru: {ex.Message}" };
            }
        }

        public async Task<ReturnValues.ReturnValue_Property__OK_Error<byte[]>> DownloadFileFromWeb_WITHMD5_Async_ONLINE(string fileName)
        {
            try
            {
                string baseFileName = Path.GetFileNameWithoutExtension(fileName);
                string extension = Path.GetExtension(fileName);
                string[] parts = baseFileName.Split('_');

                if (parts.Length != 2)
                {
                    return new ReturnValues.ReturnValue_Property__OK_Error<byte[]>() { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = $"Neplatný formát názvu souboru. Očekává se xxxx_yyyy.zzz" };
                }
                string fileType = parts[0];
                string providedMD5 = parts[1];

                string standardUrl = $"{DownloadsHost}/api/download/downloadfile/";
                string downloadServiceUrl = $"{standardUrl}{fileType}_{providedMD5}{extension}";

                using HttpClient httpClient = new HttpClient();

                HttpResponseMessage response = await httpClient.GetAsync(downloadServiceUrl);
                if (response.IsSuccessStatusCode)
                {
                    if (response.Content.Headers.ContentType?.MediaType == "application/json")
                    {
                        var jsonResponse = await response.Content.ReadAsStringAsync();
                        if (jsonResponse.Contains("Soubor je aktuální"))
                        {
                            return new ReturnValues.ReturnValue_Property__OK_Error<byte[]>() { Result = ReturnValues.ResultEnum__OK_Error.OK, Message = "Soubor je aktuální." };  // Soubor je bez změny
                        }
                    }
                    else
                    {
                        byte[] fileBytes = await response.Content.ReadAsByteArrayAsync();
                        return new ReturnValues.ReturnValue_Property__OK_Error<byte[]>() { Result = ReturnValues.ResultEnum__OK_Error.OK, OkObject = fileBytes };  // image_bytes
                    }
                }
                else
                {
                    return new ReturnValues.ReturnValue_Property__OK_Error<byte[]>() { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = $"Chyba při stahování souboru: {response.StatusCode}" };
                }
            }
            catch (Exception ex)
            {
                return new ReturnValues.ReturnValue_Property__OK_Error<byte[]>() { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = $"Výjimka při stahování souboru: {ex.Message}" };
            }
            return new ReturnValues.ReturnValue_Property__OK_Error<byte[]>() { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = $"Neznámá chyba při stahování souboru." };
        }
        public async Task<ReturnValues.ReturnValue__OK_Error> DownloadFileFromWeb_WITHMD5_Async(string fileName, string localFilePath)
        {
            try
            {
                string baseFileName = Path.GetFileNameWithoutExtension(fileName);
                string extension = Path.GetExtension(fileName);
                string[] parts = baseFileName.Split('_');

                if (parts.Length != 2)
                {
                    return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = $"Neplatný formát názvu souboru. Očekává se xxxx_yyyy.zzz" };
                }
                string fileType = parts[0];
                string providedMD5 = parts[1];


                string standardUrl = $"{DownloadsHost}/api/download/downloadfile/";
                string downloadServiceUrl = $"{standardUrl}{fileType}_{providedMD5}{extension}";

                using HttpClient httpClient = new HttpClient();

                HttpResponseMessage response = await httpClient.GetAsync(downloadServiceUrl);
                if (response.IsSuccessStatusCode)
                {
                    if (response.Content.Headers.ContentType?.MediaType == "application/json")
                    {
                        var jsonResponse = await response.Content.ReadAsStringAsync();
                        if (jsonResponse.Contains("Soubor je aktuální"))
                        {
                            return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.OK, Message = "Soubor je aktuální." };  // Soubor je bez změny
                        }
                    }
                    else
                    {
                        byte[] fileBytes = await response.Content.ReadAsByteArrayAsync();
                        await File.WriteAllBytesAsync(localFilePath, fileBytes);

                        string computedMD5;
                        using (var md5 = MD5.Create())
                        using (var stream = new FileStream(localFilePath, FileMode.Open, FileAccess.Read))
                        {
                            computedMD5 = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                        }

                        if (computedMD5 != providedMD5)
                        {
                            return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = "Nesouhlasí MD5 kontrolní součet staženého souboru." };
                        }
                        return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.OK };
                    }
                }
                else
                {
                    return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = $"Chyba při stahování souboru: {response.StatusCode}" };
                }
            }
            catch (Exception ex)
            {
                return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = $"Výjimka při stahování souboru: {ex.Message}" };
            }
            return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = $"Neznámá chyba při stahování souboru." };
        }

        public async Task<ReturnValues.ReturnValue__OK_Error> DownloadFileFromWeb_WITHMD5_2_Async(string fileName, string localFilePath, string sMD5)
        {
            try
            {
                string downloadServiceUrl = $"{DownloadsHost}/api/download/downloadfile/{fileName}";
                using HttpClient httpClient = new HttpClient();
                HttpResponseMessage response = await httpClient.GetAsync(downloadServiceUrl);
                if (response.IsSuccessStatusCode)
                {
                    if (response.Content.Headers.ContentType?.MediaType == "application/json")  // testuju zda to není soubor bez změny
                    {
                        var jsonResponse = await response.Content.ReadAsStringAsync();
                        if (jsonResponse.Contains("Soubor je aktuální"))
                        {
                            return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.OK, Message = "Soubor je aktuální." };  // Soubor je bez změny
                        }
                    }
                    else
                    {
                        byte[] fileBytes = await response.Content.ReadAsByteArrayAsync();
                        await File.WriteAllBytesAsync(localFilePath, fileBytes);

                        string computedMD5;
                        using (var md5 = MD5.Create())
                        using (var stream = new FileStream(localFilePath, FileMode.Open, FileAccess.Read))
                        {
                            computedMD5 = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                        }

                        if (computedMD5 != sMD5)
                        {
                            return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = "Nesouhlasí MD5 kontrolní součet staženého souboru." };
                        }
                        return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.OK };
                    }
                }
                else
                {
                    return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = $"Chyba při stahování souboru: {response.StatusCode}" };
                }
            }
            catch (Exception ex)
            {
                return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = $"Výjimka při stahování souboru: {ex.Message}" };
            }
            return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = $"Neznámá chyba při stahování souboru." };
        }

        #endregion

        private string UserDataKey = "";
        private string PowerUserDataKey = "";
        private string CompanyDataKey = "";

        public async Task<ReturnValues.ReturnValue__OK_Error> SET_POWERUSERKEY_OR_USER_KEY_AND_DOWNLOADFilesFromWebAsync()
        {
            // 1. Fill ENDUSER data PowerUser data keys
            bool bDownloadError = false;
            string sErrorMsg = string.Empty;
            bool PowerUserKEySet = false;
            bool UserKeySet = false;
            bool CompanyKeySet = false;
            Dictionary<string, string> receivedfilekeys = null;
            if (RECEIVED_LOCAL_DATA_KEYS == null)
            {
                receivedfilekeys = await _secureDataService.LoadFileListAsync();
                RECEIVED_LOCAL_DATA_KEYS = receivedfilekeys;  // store for refference reasons
            }
            else
            {
                receivedfilekeys = RECEIVED_LOCAL_DATA_KEYS;
            }
            if (receivedfilekeys != null)
            {
                foreach (var remote in receivedfilekeys)
                {
                    if (remote.Key.StartsWith("welrovel_user_"))
                    {
                        UserDataKey = remote.Key;
                        UserKeySet = true;
                    }

                    if (remote.Key.StartsWith("welrovel_poweruser_"))
                    {
                        PowerUserDataKey = remote.Key;
                        PowerUserKEySet = true;
                    }

                    if (remote.Key.StartsWith("welrovel_company_"))
                    {
                        CompanyDataKey = remote.Key;
                        CompanyKeySet = true;
                    }

                    // download: first the data file then apply new keys
                    if (!bDownloadError)
                    {
                        if (!ONLINE_or_WASM)
                        {
                            var downloadfilek = await DownloadFileFromWebAsync(remote.Key, remote.Value);
                            if (downloadfilek.Result == ReturnValues.ResultEnum__OK_Error.ERROR)
                            {
                                sErrorMsg = $"Chyba při stahování souboru {remote.Key}: " + downloadfilek.Message;
                                await PRITENIX.Log.L.MAsync(sErrorMsg);
                                bDownloadError = true;
                            }
                        }
                    }
                }
            }
            else
            {
                bDownloadError = true;
            }
            if (!UserKeySet)
            {
                UserDataKey = String.Empty;
            }
            if (!PowerUserKEySet)
            {
                PowerUserDataKey = String.Empty;
            }
            if (!CompanyKeySet)
            {
                CompanyDataKey = String.Empty;
            }
            if (bDownloadError)
            {
                return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.ERROR, Message = sErrorMsg };
            }
            return new ReturnValues.ReturnValue__OK_Error { Result = ReturnValues.ResultEnum__OK_Error.OK };
        }

        private string GetLocalFilePath(string fileName, string md5Hash)
        {
            return Path.Combine(_pathService.getAppDataDirectory(), fileName);
        }

        #region ....ObjednavkaPoptavkaNabidkaState ..
        public void ClearOrderAndInquiry()
        {
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo = string.Empty;
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo = string.Empty;
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniOZ = string.Empty;
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK = string.Empty;
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_datumOZ = null;
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_poznamka = string.Empty;
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_PozadovaneDatumSplatnosti = DateTime.Now.Add(TimeSpan.FromDays(14));
            _Page_ObjednavkaPoptavkaNabidka_State.NABIDKA_SELECTED_Item = null;
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_SELECTED_Item = null;

            if (this.Products != null)
            {
                foreach (var p in Products)
                {
                    p.OBJEDNAVKAPOPTAVKA_Objednat = 0;
                    p.OBJEDNAVKAPOPTAVKA_pozadovana_cena = p.MojeCena;
                    p.OBJEDNAVKAPOPTAVKA_pozadovana_sleva = 0M;
                    p.OBJEDNAVKAPOPTAVKA_povolit_poptavku = false;
                    p.OBJEDNAVKAPOPTAVKA_Poznamka = String.Empty;

                    p.OBJEDNAVKAPOPTAVKA_Nabidnout = 0;
                    p.OBJEDNAVKAPOPTAVKA_nabizena_cena = p.CenaNakup;
                    p.OBJEDNAVKAPOPTAVKA_povolit_nabidku = false;
                }
            }
        }

        public void UpdateProductsFromPoptavka(PoptavkaItem poptavka)
        {
            ClearOrderAndInquiry();
            foreach (var radek in poptavka.Radky)
            {
                // Najdi produkt podle ID nebo Katalogu
                var product = this.Products.FirstOrDefault(product =>
                    radek.Product_POHODA_ID == product.POHODA_ProductID);

                if (product == null)
                {
                    product = this.Products.FirstOrDefault(product =>
                         radek.Product_POHODA_Katalog == product.Katalog);
                }
                // pokud je produkt nalezen, přidáme množství podle ceny položky
                if (product != null)
                {
                    if (radek.OUTPUT_POHODA_PriceNoTax >= 0)
                    {
                        product.OBJEDNAVKAPOPTAVKA_Objednat = radek.Mnozstvi;
                    }
                    else
                    {
                        product.OBJEDNAVKAPOPTAVKA_Nabidnout = radek.Mnozstvi;
                    }
                }
                else
                {
                    _toastService.ShowToast("INFO", $"Položka s ID {radek.Product_POHODA_ID} ani kódem {radek.Product_POHODA_Katalog} nebyla nalezena.");
                }
            }
        }

        public void UpdateProductsFromObjednavka(ObjednavkaItem objednavka)
        {
            ClearOrderAndInquiry();

            foreach (var radek in objednavka.Radky)
            {
                // Najdi produkt podle ID nebo Katalogu
                var product = this.Products.FirstOrDefault(product =>
                    radek.Product_POHODA_ID == product.POHODA_ProductID);

                if (product == null)
                {
                    product = this.Products.FirstOrDefault(product =>
                         radek.Product_POHODA_Katalog == product.Katalog);
                }

                // pokud je produkt nalezen, přidáme množství podle ceny položky
                if (product != null)
                {
                    if (radek.OUTPUT_POHODA_PriceNoTax >= 0)
                    {
                        product.OBJEDNAVKAPOPTAVKA_Objednat = radek.Mnozstvi;
                    }
                    else
                    {
                        product.OBJEDNAVKAPOPTAVKA_Nabidnout = radek.Mnozstvi;
                    }
                }
                else
                {
                    _toastService.ShowToast("INFO", $"Položka s ID {radek.Product_POHODA_ID} ani kódem {radek.Product_POHODA_Katalog} nebyla nalezena.");
                }
            }
        }

        #endregion
        #region ....USER JSON

        public bool IsUserDataKey
        {
            get
            {
                return !string.IsNullOrEmpty(UserDataKey);
            }
        }
        public bool IsPowerUserDataKey
        {
            get
            {
                return !string.IsNullOrEmpty(PowerUserDataKey);
            }
        }
        private PRITENIX.HUB.AppUserMode appUserMode;

        public PRITENIX.HUB.AppUserMode MOD_APLIKACE__AppUserMode
        {
            get { return appUserMode; }

            set
            {
                if (appUserMode!=value)
                {
                    appUserMode = value;  OnPropertyChanged(nameof(MOD_APLIKACE__AppUserMode));
                }
            }
        }

        public bool IsVisibleForThisUser(TargetAudience targetAudience)
        {
            switch (targetAudience)
            {
                case TargetAudience.only_basic_user:
                    return appUserMode == AppUserMode.basic_user;
                case TargetAudience.all:
                    return true;
                case TargetAudience.only_public:
                    return appUserMode == AppUserMode.public_user;
                case TargetAudience.basic_admin_or_power_user:
                    return appUserMode != AppUserMode.public_user;
                case TargetAudience.power_user_or_admin_or_user_with_more_companies:
                    return appUserMode switch
                    {
                        AppUserMode.public_user => false,
                        AppUserMode.basic_user => IsUserDataKey && (COMPANIES_LIST?.Count ?? 0) > 1,
                        _ => true
                    };
                case TargetAudience.power_user_or_admin:
                    return appUserMode switch
                    {
                        AppUserMode.public_user => false,
                        AppUserMode.basic_user => false,
                        _ => true
                    };
                case TargetAudience.only_admin:
                    return appUserMode == AppUserMode.admin_user;
                default:
                    return false;
            }
        }
        #endregion

        #region ....Global state keys
        bool bAppDataLoaded = false;
        public bool AppDataLoaded { get => bAppDataLoaded; set { if (bAppDataLoaded != value) { bAppDataLoaded = value; OnPropertyChanged(nameof(AppDataLoaded)); } } }

        bool _OrdersToSEND = false;
        public bool OrdersToSEND { get => _OrdersToSEND; set { if (_OrdersToSEND != value) { _OrdersToSEND = value; OnPropertyChanged(nameof(OrdersToSEND)); } } }


        bool _InquiriesToSEND = false;
        public bool InquiriesToSEND { get => _InquiriesToSEND; set { if (_InquiriesToSEND != value) { _InquiriesToSEND = value; OnPropertyChanged(nameof(InquiriesToSEND)); } } }



        public string? MY_ConnectionID { get; set; } = null;

        public Dictionary<string, string> RECEIVED_LOCAL_DATA_KEYS { get; set; }

        bool _hasAkcniCeny = false;
        public bool HasAkcniCeny { get => _hasAkcniCeny; private set { if (_hasAkcniCeny != value) { _hasAkcniCeny = value; OnPropertyChanged(nameof(HasAkcniCeny)); } } }

        bool _isConnectedToHub = false;
        public bool IsConnectedToHub { get => _isConnectedToHub; set { if (_isConnectedToHub != value) { _isConnectedToHub = value; OnPropertyChanged(nameof(IsConnectedToHub)); } } }

        public string ReceivedMessage { get; private set; }

        public void UpdateData(string message)
        {
            ReceivedMessage = message;
        }

        int _Page02_ItemCount = 0;
        public int Page02_ItemCount { get => _Page02_ItemCount; set { if (_Page02_ItemCount != value) { _Page02_ItemCount = value; OnPropertyChanged(nameof(Page02_ItemCount)); } } }

        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
        public string Param4 { get; set; }
        public string Param5 { get; set; }
        public string Param6 { get; set; }
        public int CounterState { get; set; }
        public decimal TotalPrice { get; set; }
        public int IncrementalData { get; set; }
        #endregion
        #region ....DATA ITEMS
        public System.Collections.ObjectModel.ObservableCollection<OznaceniItem> OznaceniItems { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<PouzitiItem> PouzitiItems { get; set; }
        public List<SkodlivyCinitelItem> SkodlivyCinitelItems { get; set; }
        public List<UcinnaLatkaItem> UcinnaLatkaItems { get; set; }
        public List<PlodinaItem> PlodinaItems { get; set; }
        public List<BiologickaFunkceItem> BiologickaFunkceItems { get; set; }
        public List<VyrobceItem> VyrobceItems { get; set; }
        public List<RozhodnutiItem> RozhodnutiItems { get; set; }
        public List<FormaItem> FormaItems { get; set; }
        public List<DrzitelPovoleniItem> DrzitelPovoleniItems { get; set; }
        public List<Item_LeftMenu> LEFT_MENU_LINKS { get; set; }
        public List<Item_LeftMenu> TopMenuLinks { get; set; }

        #endregion
        #region ....DATA BIND GRIDS
        public ObservableCollection<ProductItem> Products { get; set; }
        
        public ObservableCollection<CompanyItem> COMPANIES_LIST { get; set; } //COMPANIES 1+
        public List<PowerUserItem> PowerUsers { get; set; }

        public async Task UpdateObrazek(AktualitaItem aktualita)
        {
            string fileName = Path.GetFileName(aktualita.ObrazekUrlLokalni);
            string localPath = Path.Combine("wwwroot", "images", fileName);

            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(aktualita.ObrazekUrlLokalni);
                response.EnsureSuccessStatusCode();

                await using var fs = new FileStream(localPath, FileMode.Create);
                await response.Content.CopyToAsync(fs);
            }

            aktualita.ObrazekUrlLokalni = "/images/" + fileName;
        }
        #endregion
        #region  ....Location Search
        
        public short GetVyrobceBitPositionById(int id)
        {
            var item = VyrobceItems.FirstOrDefault(v => v.Id == id);
            if (item == null) return -1;
            return item.BitPosition;
        }
        public VyrobceItem GetVyrobceById(int id)
        {
            var item = VyrobceItems.FirstOrDefault(v => v.Id == id);
            if (item == null) throw new Exception("Nenalezen výrobce");
            return item;
        }
        public DrzitelPovoleniItem GetDrzitelPovoleniById(int id)
        {
            var item = DrzitelPovoleniItems.FirstOrDefault(v => v.Id == id);
            if (item == null) throw new Exception("Nenalezen držitel povolení");
            return item;
        }
        public FormaItem GetFormaById(int id)
        {
            var item = FormaItems.FirstOrDefault(v => v.Id == id);
            if (item == null) throw new Exception("Nenalezena forma přípravku");
            return item;
        }
        public RozhodnutiItem GetRozhodnutiId(int id)
        {
            var item = RozhodnutiItems.FirstOrDefault(v => v.Id == id);
            if (item == null) throw new Exception("Nenalezeno rozhodnutí");
            return item;
        }
        public UcinnaLatkaItem GetUcinnaLatkaById(int id)
        {
            var item = UcinnaLatkaItems.FirstOrDefault(v => v.Id == id);
            if (item == null) throw new Exception("Nenalezena účinná látka");
            return item;
        }
        public BiologickaFunkceItem GetBiologickaFunkceById(int id)
        {
            var item = BiologickaFunkceItems.FirstOrDefault(v => v.Id == id);
            if (item == null) throw new Exception("Nenalezena biologicka funkce");
            return item;
        }
        #endregion
    }
}
