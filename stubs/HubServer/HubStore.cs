// Part of the stand-in back-end (see Program.cs): the accounts, installations, chats and data files the
// hub works on. hub.json holds what only the server knows; files/ holds what the clients download. The
// company files are the source of each company's documents; the user, power-user and admin files are
// rebuilt from them after every change, so every change gives the affected files a new MD5.
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using PRITENIX.HUB;
using PRITENIX.ReturnValues;

namespace HubServer;

public class Account
{
    public string Key { get; set; } = "";
    public string Code { get; set; } = "";
    public string Email { get; set; } = "";
    public string Name { get; set; } = "";
    public ASINAccessLevel Level { get; set; }
    public string? PohodaId { get; set; }
    public bool IsOZ { get; set; }
    public bool IsLogistik_A { get; set; }
    public bool IsLogistik_B { get; set; }
    public bool IsLogistik_C { get; set; }
    public List<string> Companies { get; set; } = new();
    /// <summary>Id the chat page uses for this person (a power user's POHODA id).</summary>
    [JsonIgnore] public string ChatId => PohodaId ?? Key;
}

public class Installation
{
    public string? Account { get; set; }
    public string? Company { get; set; }
}

public class ChatThreadRecord : ChatThread_DTO
{
    public List<string> Participants { get; set; } = new();
}

public class HubState
{
    public List<Account> Accounts { get; set; } = new();
    public Dictionary<Guid, Installation> Installations { get; set; } = new();
    public List<ChatThreadRecord> Chats { get; set; } = new();
    /// <summary>Answers already given per reference GUID: the client resends after timeouts.</summary>
    public Dictionary<Guid, RESULT_UNIVERSAL_GUID_JSON> Processed { get; set; } = new();
    /// <summary>Inquiries of public (not activated) users, who have no company.</summary>
    public List<OBJEDNAVKAPOPTAVKA_SEND_State> PublicInquiries { get; set; } = new();
    public int LastDocument { get; set; }
}

public partial class HubStore
{
    static readonly string[] CommonFiles =
    {
        "welrovel_appsettings_all.json", "welrovel_oznaceni_all.json", "welrovel_pouziti_all.json",
        "welrovel_ucinnelatky_all.json", "welrovel_drzitelpovoleni_all.json", "welrovel_vyrobce_all.json",
        "welrovel_rozhodnuti_all.json", "welrovel_forma_all.json", "welrovel_biologickefunkce_all.json",
        "welrovel_produkty_all.json",
    };
    public const string DeactivateCode = "X-DEACTIVATE";
    static readonly JsonSerializerSettings StateSettings = new() { Formatting = Formatting.Indented, Converters = { new StringEnumConverter() } };

    readonly object _gate = new();
    readonly string _files, _stateFile;
    readonly Action<string> _log;
    readonly Dictionary<string, Guid> _connections = new();
    readonly HubState _state;

    public HubStore(string seedDir, string dataDir, Action<string> log)
    {
        _log = log;
        _stateFile = Path.Combine(dataDir, "hub.json");
        _files = Path.Combine(dataDir, "files");
        if (!File.Exists(_stateFile)) CopyDir(seedDir, dataDir);
        _state = JsonConvert.DeserializeObject<HubState>(File.ReadAllText(_stateFile), StateSettings)!;
        lock (_gate) RebuildDerivedFiles();
        log($"HubServer data folder: {dataDir}");
    }

    static void CopyDir(string from, string to)
    {
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target, true);
        }
    }

    public void Log(string message) => _log(message);

    void SaveState() => File.WriteAllText(_stateFile, JsonConvert.SerializeObject(_state, StateSettings));

    public static string Md5(byte[] bytes) => Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant();

    /// <summary>A stored file by its name; data files are asked for as "name_md5".</summary>
    public byte[]? ReadServedFile(string name)
    {
        if (Path.GetFileName(name) != name) return null;
        lock (_gate)
        {
            var path = Path.Combine(_files, name);
            int cut = name.LastIndexOf('_');
            if (!File.Exists(path) && cut > 0 && name.Length - cut - 1 == 32)
                path = Path.Combine(_files, name[..cut]);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
    }

    public void Disconnected(string connectionId)
    {
        lock (_gate) _connections.Remove(connectionId);
    }

    Account? AccountOf(Installation inst) => _state.Accounts.FirstOrDefault(a => a.Key == inst.Account);

    /// <summary>Files the installation may have, each with the MD5 of the bytes served now.</summary>
    Dictionary<string, string> FilesFor(Installation inst)
    {
        var names = new List<string>(CommonFiles);
        var account = AccountOf(inst);
        switch (account?.Level)
        {
            case ASINAccessLevel.basic_user:
                names.Add($"welrovel_user_{account.Key}.json");
                break;
            case ASINAccessLevel.power_user:
                names.Add($"welrovel_poweruser_{account.Key}.json");
                break;
            case ASINAccessLevel.admin_user:
                names.AddRange(new[] { "welrovel_produkty_poweruser.json", "welrovel_powerusers_admin.json", "welrovel_users_admin.json" });
                break;
        }
        if (account?.Level >= ASINAccessLevel.power_user && inst.Company != null)
            names.Add(CompanyFile(inst.Company));
        return names.ToDictionary(n => n, n => Md5(File.ReadAllBytes(Path.Combine(_files, n))));
    }

    AINStatus StatusOf(Installation inst) => new()
    {
        Status = inst.Account == null ? ASINStatusType.notactivated : ASINStatusType.activated,
        AccessLevel = AccountOf(inst)?.Level ?? ASINAccessLevel.public_user,
        DataKeys = FilesFor(inst),
        TimeStamp = DateTime.UtcNow,
    };

    static ReturnValue_Property__OK_Error<T> Ok<T>(T value) => new() { Result = ResultEnum__OK_Error.OK, OkObject = value };
    static ReturnValue__OK_Error Error(string message) => new() { Result = ResultEnum__OK_Error.ERROR, Message = message };

    /// <summary>Answers one InvokeServerMethod call; the list holds the HandleClientMethod calls to make.</summary>
    public (object Answer, List<(string ConnectionId, ClientMethodRequest Request)> Pushes) Handle(HubMethodType type, JToken data, string connectionId)
    {
        var pushes = new List<(string, ClientMethodRequest)>();
        lock (_gate)
        {
            try
            {
                var sender = data.ToObject<senderBase>()!;
                if (sender._GUID_Activation == Guid.Empty) return (Error("Není inicializován identifikátor aplikace"), pushes);
                _connections[connectionId] = sender._GUID_Activation;
                if (!_state.Installations.TryGetValue(sender._GUID_Activation, out var inst))
                    _state.Installations[sender._GUID_Activation] = inst = new Installation();
                var account = AccountOf(inst);
                object answer = type switch
                {
                    HubMethodType.FROM_CLIENT__FOR_HUB__ConnectAsClient => Connect(inst, account, connectionId, pushes),
                    HubMethodType.FROM_CLIENT__FOR_HUB__Activate => Activate(inst, data.ToObject<DATA_FROM_CLIENT__FOR_HUB__Activate>()!, connectionId, pushes),
                    HubMethodType.FROM_CLIENT__FOR_HUB__Switch => Switch(inst, account, data.ToObject<DATA_FROM_CLIENT__FOR_HUB__Switch>()!),
                    HubMethodType.FROM_CLIENT__FOR_HUB__ChatMessage => Chat(inst, account, data.ToObject<DATA_FROM_CLIENT__FOR_HUB_ChatMessage>()!, pushes),
                    HubMethodType.FROM_CLIENT__FOR_HUB__Order or HubMethodType.FROM_CLIENT__FOR_HUB__Inquiry =>
                        Document(account, data.ToObject<DATA_OBJEDNAVKAPOPTAVKA_SEND_State_GUIDs_Reference>()!, type == HubMethodType.FROM_CLIENT__FOR_HUB__Order),
                    _ when account == null => Error("Aplikace není aktivována"),
                    HubMethodType.FROM_CLIENT__FOR_HUB__Inquiry_OZ_State => Decide(account, false, data.ToObject<DATA_OBJEDNAVKAPOPTAVKA_SEND_Inquiry_OZ_State>()!.DATA),
                    HubMethodType.FROM_CLIENT__FOR_HUB__Inquiry_Customer_State => Decide(account, false, data.ToObject<DATA_OBJEDNAVKAPOPTAVKA_SEND_Poptavka_Customer_State>()!.DATA),
                    HubMethodType.FROM_CLIENT__FOR_HUB__Order_OZ_State => Decide(account, true, data.ToObject<DATA_OBJEDNAVKAPOPTAVKA_SEND_Order_OZ_State>()!.DATA),
                    HubMethodType.FROM_CLIENT__FOR_HUB__Order_LOGISTIK_State => Decide(account, true, data.ToObject<DATA_OBJEDNAVKAPOPTAVKA_SEND_Order_LOGISTIK_State>()!.DATA),
                    HubMethodType.FROM_CLIENT__FOR_HUB__CompanyInternalNoteEdit => InternalNote(account, data.ToObject<DATA_COMPANY_INTERNAL_NOTE_EDIT>()!.DATA),
                    _ => Error($"Neznámý požadavek {type}"),
                };
                return (answer, pushes);
            }
            catch (Exception ex)
            {
                _log($"{type} failed: {ex}");
                return (Error(ex.Message), pushes);
            }
        }
    }

    /// <summary>An activated user gets the chat threads he takes part in when he logs in (admin: all).</summary>
    object Connect(Installation inst, Account? account, string connectionId, List<(string, ClientMethodRequest)> pushes)
    {
        if (account != null) pushes.Add((connectionId, ThreadsOf(account)));
        return Ok(StatusOf(inst));
    }

    /// <summary>The thread list the account sees, taken now: the pushes go out after the lock is left.</summary>
    ClientMethodRequest ThreadsOf(Account account) => new()
    {
        CorrelationId = Guid.NewGuid().ToString("N"),
        MethodType = HubMethodType.FROM_HUB__FOR_CLIENT_POWERUSER_CHATS,
        Data = JToken.FromObject(_state.Chats.Where(t => Sees(account, t)).ToList()),
    };

    object Activate(Installation inst, DATA_FROM_CLIENT__FOR_HUB__Activate request, string connectionId, List<(string, ClientMethodRequest)> pushes)
    {
        if (request.ActivationCode == DeactivateCode)
        {
            inst.Account = inst.Company = null;
            SaveState();
            return Ok(StatusOf(inst));
        }
        if (!string.IsNullOrWhiteSpace(request.ActivationCode))
        {
            var byCode = _state.Accounts.FirstOrDefault(a => string.Equals(a.Code, request.ActivationCode.Trim(), StringComparison.OrdinalIgnoreCase));
            if (byCode == null) return Error("Neplatný aktivační kód.");
            inst.Account = byCode.Key;
            inst.Company = null;
            SaveState();
            return Connect(inst, byCode, connectionId, pushes);
        }
        var byEmail = _state.Accounts.FirstOrDefault(a => string.Equals(a.Email, request.ActivationEmail?.Trim(), StringComparison.OrdinalIgnoreCase));
        if (byEmail == null) return Error("Neznámý e-mail.");
        // No mail goes out from here: the code the e-mail would carry is written to the log.
        _log($"Activation e-mail for {byEmail.Email}: code {byEmail.Code}");
        return Ok(StatusOf(inst));
    }

    object Switch(Installation inst, Account? account, DATA_FROM_CLIENT__FOR_HUB__Switch request)
    {
        if (account == null) return Error("Aplikace není aktivována");
        if (!string.IsNullOrWhiteSpace(request.CompanyCode))
        {
            if (account.Level < ASINAccessLevel.power_user || !MayUse(account, request.CompanyCode) || !File.Exists(Path.Combine(_files, CompanyFile(request.CompanyCode))))
                return Error($"Firma {request.CompanyCode} není dostupná.");
            inst.Company = request.CompanyCode;
            SaveState();
        }
        else if (request.BasicUserCode != account.Key)
            return Error($"Uživatel {request.BasicUserCode} není dostupný.");
        return Ok(StatusOf(inst));
    }

    static bool MayUse(Account account, string companyKey) => account.Level == ASINAccessLevel.admin_user || account.Companies.Contains(companyKey);

    static bool Sees(Account account, ChatThreadRecord thread) => account.Level == ASINAccessLevel.admin_user || thread.Participants.Contains(account.ChatId);

    object Chat(Installation inst, Account? account, DATA_FROM_CLIENT__FOR_HUB_ChatMessage request, List<(string, ClientMethodRequest)> pushes)
    {
        var message = request.ChatMessage;
        if (account == null) return Error("Aplikace není aktivována");
        if (message == null || string.IsNullOrWhiteSpace(message.Text)) return Error("Prázdná zpráva.");
        if (string.IsNullOrWhiteSpace(message.ThreadId)) message.ThreadId = Guid.NewGuid().ToString("N");
        var thread = _state.Chats.FirstOrDefault(t => t.Id == message.ThreadId);
        if (thread == null)
            _state.Chats.Add(thread = new ChatThreadRecord { Id = message.ThreadId, Name = string.IsNullOrWhiteSpace(message.ThreadName) ? account.Name : message.ThreadName });
        if (!thread.Participants.Contains(account.ChatId)) thread.Participants.Add(account.ChatId);
        // A resent message (same Id) is stored once but confirmed again.
        bool stored = string.IsNullOrWhiteSpace(message.Id) || thread.Messages.All(m => m.Id != message.Id);
        if (stored)
        {
            if (string.IsNullOrWhiteSpace(message.Id)) message.Id = Guid.NewGuid().ToString("N");
            if (message.CreatedAt == default) message.CreatedAt = DateTime.UtcNow;
            message.Delivery = ChatDeliveryState.Sent;
            message.ThreadName = thread.Name;
            thread.Messages.Add(message);
            thread.LastMessageAt = DateTime.UtcNow;
            SaveState();
        }
        else message = thread.Messages.First(m => m.Id == message.Id);
        var push = new DATA_FROM_CLIENT__FOR_HUB_ChatMessage { ChatMessage = message };
        foreach (var (connectionId, installationId) in _connections)
            if (_state.Installations.TryGetValue(installationId, out var other) && AccountOf(other) is { } reader && Sees(reader, thread))
            {
                pushes.Add((connectionId, new ClientMethodRequest
                {
                    CorrelationId = Guid.NewGuid().ToString("N"),
                    MethodType = HubMethodType.FROM_HUB__FOR_CLIENT_POWERUSER_MESSAGE,
                    Data = push,
                }));
                // The client hands the message only to an open chat page; the page applies the last thread list when it opens.
                if (stored) pushes.Add((connectionId, ThreadsOf(reader)));
            }
        return Ok(StatusOf(inst));
    }
}
