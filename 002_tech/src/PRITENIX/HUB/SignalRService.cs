/*
 * Keeps one SignalR hub connection for the client app, wraps the calls it makes to the hub, and
 * handles the pushes it receives from it. The SEND_ methods build each outgoing request: they pack
 * the installation, active and next GUIDs from the shared GlobalData with a payload and call the
 * hub method InvokeServerMethod with a HubMethodType selector. The activation, switch and refresh
 * methods check the returned result, store the data-key checksums, app mode and timestamp through
 * SecureDataService, and then reload GlobalData. Incoming pushes arrive at HandleClientMethod, are
 * raised as chat events for the UI, and are answered with the request's correlation id. A
 * 10-second timer reconnects when the link is down, re-registers the client and retries queued
 * inquiries and orders, with a flag and a semaphore keeping reconnects and resends from running
 * twice.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using PRITENIX.DATA;
using PRITENIX.ReturnValues;
using PRITENIX.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sentry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static PRITENIX.HUB.ClientConnectionManager;

namespace PRITENIX.HUB;



/// <summary>
/// Disposing through DisposeAsync tears down the hub connection, the check timer and the reconnect
/// semaphore; until then the timer keeps working in the background whether or not StartAsync was
/// called.
/// </summary>
public class SignalRService : IAsyncDisposable
{
    /// <summary>
    /// Built once in the constructor and never replaced, so every reconnect restarts this same
    /// object and the handlers registered on it stay attached.
    /// </summary>
    private readonly HubConnection _hubConnection;
    /// <summary>
    /// Shared application state: this class both reads it (GUIDs, pending-send flags, the company
    /// list) and writes it (IsConnectedToHub, RECEIVED_LOCAL_DATA_KEYS, AppReadyType, the active
    /// company), and the timer callback reads it on a thread-pool thread.
    /// </summary>
    private readonly GlobalData _globalData;
    private readonly IPage_ObjednavkaPoptavkaNabidka_State _Page_ObjednavkaPoptavkaNabidka_State;
    private readonly SecureDataService _secureDataService;
    private readonly ToastService _toastService;
    private readonly StoreDataService _storeDataService;
    /// <summary>
    /// Assigned in InitializeConnectionManagement rather than at declaration, which is why it is
    /// not readonly; the constructor always calls that method, so it is set before DisposeAsync can
    /// use it.
    /// </summary>
    private Timer _connectionCheckTimer;
    /// <summary>
    /// Count of one, so only one AttemptReconnectAsync body runs at a time; _reconnecting is the
    /// fast check made before waiting on it.
    /// </summary>
    private readonly SemaphoreSlim _reconnectLock = new(1, 1);
    /// <summary>
    /// Count of one, so queued items are sent by one AttemptReSendAsync at a time; _reSending lets
    /// a second caller return at once instead of queueing behind the first.
    /// </summary>
    private readonly SemaphoreSlim _reSendLock = new(1, 1);
    /// <summary>
    /// True while AttemptReSendAsync runs, including while it waits on _reSendLock.
    /// </summary>
    private bool _reSending;
    /// <summary>
    /// Set by AttemptReconnectAsync and the Closed handler and cleared in their finally blocks and
    /// in the Reconnected handler; the timer skips CheckConnectionAsync while it is true.
    /// </summary>
    private bool _reconnecting;

    [Obsolete]
     private async Task<ReturnValue_Property__OK_Error<AINStatus>> CLIENT__FOR_HUB__Allowed_Async(Guid _GUID_Active, Guid _GUID_Next, Guid _GUID_Installation, string Version, string USERCODE)
    {
        try
        {
            // The hub is called only in the Connected state; in any other state control falls
            // through to the generic not-connected error below instead of throwing.
            if (IsConnected)
            {
                var response = await _hubConnection.InvokeAsync<ReturnValue_Property__OK_Error<AINStatus>>(
                    "CLIENT__FOR_HUB__Allowed_Async", _GUID_Active, _GUID_Next, _GUID_Installation, Version, USERCODE);
                return response;
            }
        }
        catch (Exception ex)
        {
            // A failed invoke, such as a dropped connection or a hub-side exception, is turned
            // into an ERROR result that carries the exception text, so callers only inspect
            // Result.
            return new ReturnValue_Property__OK_Error<AINStatus>()
            {
                Result = ResultEnum__OK_Error.ERROR,
                Message = ex.Message
            };
        }

        // Reached only when IsConnected was false, so no hub call was made.
        return new ReturnValue_Property__OK_Error<AINStatus>()
        {
            Result = ResultEnum__OK_Error.ERROR,
            Message = "Nejste připojeni k internetu nebo nefunguje server!"
        };
    }
    [Obsolete]
     public async Task<ReturnValue__OK_Error> CLIENT__FOR_HUB__EMAIL_RequestRegistration_Async(Guid _GUID_Active, Dictionary<string, string> KeyValuePairs)
    {
        try
        {
            // Same pattern as the method above: call by hub method name while connected, otherwise
            // return an ERROR result.
            if (IsConnected)
            {
                var response = await _hubConnection.InvokeAsync<ReturnValue__OK_Error>(
                    "CLIENT__FOR_HUB__EMAIL_RequestRegistration_Async", _GUID_Active, KeyValuePairs);
                return response;
            }
        }
        catch (Exception ex)
        {
            return new ReturnValue__OK_Error()
            {
                Result = ResultEnum__OK_Error.ERROR,
                Message = ex.Message,
            };
        }

        return new ReturnValue__OK_Error()
        {
            Result = ResultEnum__OK_Error.ERROR,
            Message = "Nejste připojeni k internetu nebo nefunguje server!"
        };
    }
    [Obsolete]
     public async Task<ReturnValue_Property__OK_Error<CompanyInfo>> CLIENT__FOR_HUB__ValidateICO_Async(Guid _GUID_Active, string ico)
    {
        try
        {
            // Unlike the two methods above, the exception text is discarded, so a failed call and
            // a missing connection return the same generic message.
            if (IsConnected)
                return await _hubConnection.InvokeAsync<ReturnValue_Property__OK_Error<CompanyInfo>>(
                    "CLIENT__FOR_HUB__ValidateICO_Async", _GUID_Active, ico);
        }
        catch
        {
        }

        return new ReturnValue_Property__OK_Error<CompanyInfo>()
        {
            Result = ResultEnum__OK_Error.ERROR,
            Message = "Chyba při komunikaci s hubem"
        };
    }


    /// <summary>
    /// Constructing the service already starts background work: InitializeConnectionManagement
    /// starts a timer whose first tick is due at once, so a connection attempt can begin before
    /// StartAsync is called.
    /// </summary>
    public SignalRService(
        string hubUrl, 
        GlobalData globalData, 
        SecureDataService secureDataService, 
        ToastService toastService,
        IPage_ObjednavkaPoptavkaNabidka_State Page_ObjednavkaPoptavkaNabidka_State,
        StoreDataService storeDataService)
    {
        // The Newtonsoft protocol makes payload properties typed as object arrive as JToken, which
        // is why HandleClientMethod tests for JToken first; automatic reconnect uses the library's
        // default retry schedule and raises Closed once that schedule is used up.
        _hubConnection = new HubConnectionBuilder()
            .WithUrl(hubUrl)
            .AddNewtonsoftJsonProtocol()
            .WithAutomaticReconnect()
            .Build();

        _Page_ObjednavkaPoptavkaNabidka_State = Page_ObjednavkaPoptavkaNabidka_State;

        _secureDataService = secureDataService;
        _toastService = toastService;

        _globalData = globalData;
        // A freshly built connection has not been started, so this writes false and the first
        // timer tick sees the client as disconnected.
        _globalData.IsConnectedToHub = _hubConnection.State == HubConnectionState.Connected;

        _storeDataService = storeDataService;


        // Handlers must be registered before the connection starts, or pushes sent right after the
        // handshake would find no handler.
        RegisterHandlers();
        // Starts the timer and attaches the Closed, Reconnected and Reconnecting handlers.
        InitializeConnectionManagement();

    }


    /// <summary>
    /// Raised for each chat message pushed by the hub; a subscriber's awaited task is awaited in
    /// turn by HandleClientMethod, so the reply to the hub waits for the UI callback.
    /// </summary>
    public event Func<ChatMessage_DTO, Task>? IncomingChatMessage;
    /// <summary>
    /// Null until the first thread list arrives; then holds the latest list, so a component that
    /// subscribes late can still read the last state.
    /// </summary>
    public List<ChatThread_DTO>? LastThreadsSnapshot { get; private set; }

    // Zpětné obtékání – v HandleClientMethod vyvolej
    private Task RaiseIncomingChatMessageAsync(ChatMessage_DTO dto)
    {
        // Invoking a multicast Func returns only the last subscriber's task, so only that handler
        // is awaited; with no subscriber the message is dropped.
        return IncomingChatMessage is null ? Task.CompletedTask : IncomingChatMessage.Invoke(dto);
    }

    public event Func<List<ChatThread_DTO>, Task>? IncomingChatThreads;
    private Task RaiseIncomingChatThreadsAsync(List<ChatThread_DTO> threads)
    {
        // The snapshot is stored before the handlers run, so it is current even if a handler
        // throws.
        LastThreadsSnapshot = threads;
        return IncomingChatThreads is null ? Task.CompletedTask : IncomingChatThreads.Invoke(threads);
    }





    private void RegisterHandlers()
    {
        // Every push from the hub comes through the single client method HandleClientMethod, and
        // the MethodType inside the request selects what it means.
        _hubConnection.On<ClientMethodRequest>("HandleClientMethod", async request =>
        {
            await HandleClientMethod(request);
        });
    }

    /// <summary>
    /// Decodes one hub push, dispatches it by MethodType, and always answers with a
    /// ClientMethodResponse carrying the same CorrelationId, so the hub can match the reply to its
    /// request.
    /// </summary>
    private async Task HandleClientMethod(ClientMethodRequest request)
    {
        // Stays null for a handled push and for an unknown type; it becomes an ErrorResponse only
        // when decoding or a UI callback throws.
        object? responseData = null;

        try
        {
            switch (request.MethodType)
            {
            
                case HubMethodType.FROM_HUB__FOR_CLIENT_POWERUSER_MESSAGE:
                    {
                        // umí přijít jako JToken, DTO, nebo string
                        DATA_FROM_CLIENT__FOR_HUB_ChatMessage? client_in_data = null;

                        // The payload may arrive as a JToken (the normal case with the Newtonsoft
                        // protocol), as the typed DTO, or as a JSON string; a null payload or a
                        // blank string matches none of these and leaves the value null.
                        if (request.Data is JToken jt1)
                            client_in_data = jt1.ToObject<DATA_FROM_CLIENT__FOR_HUB_ChatMessage>();
                        else if (request.Data is DATA_FROM_CLIENT__FOR_HUB_ChatMessage dto1)
                            client_in_data = dto1;
                        else if (request.Data is string s1 && !string.IsNullOrWhiteSpace(s1))
                            client_in_data = Newtonsoft.Json.JsonConvert.DeserializeObject<DATA_FROM_CLIENT__FOR_HUB_ChatMessage>(s1);

                        // When nothing could be decoded, nothing is raised and the hub still gets
                        // an empty reply below.
                        if (client_in_data is not null)
                        {
                            // 👇 přímý callback do UI
                            await RaiseIncomingChatMessageAsync(client_in_data.ChatMessage);
                            break;
                        }
                        break;
                    }
                case HubMethodType.FROM_HUB__FOR_CLIENT_POWERUSER_CHATS:
                    {
                        // umí přijít jako JToken, DTO, nebo string
                        List<ChatThread_DTO>? chats = null;

                        // Same three payload forms as the chat message case, here decoding a whole
                        // list of threads.
                        if (request.Data is JToken jt2)
                            chats = jt2.ToObject<List<ChatThread_DTO>>();
                        else if (request.Data is List<ChatThread_DTO> dto2)
                            chats = dto2;
                        else if (request.Data is string s2 && !string.IsNullOrWhiteSpace(s2))
                            chats = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ChatThread_DTO>>(s2);

                        // An empty but non-null list is still raised and replaces
                        // LastThreadsSnapshot.
                        if (chats is not null)
                        {
                            // 👇 přímý callback do UI
                            await RaiseIncomingChatThreadsAsync(chats);
                            break;
                        }

                        break;
                    }
                default:
                    // Unknown types are only logged; the push is still answered below with null
                    // data.
                    Console.WriteLine($"Unknown method type: {request.MethodType}");
                    break;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error processing method {request.MethodType}: {ex.Message}");
            // The reply carries only the exception message, and the exception is not rethrown.
            responseData = new ErrorResponse { Message = ex.Message };
        }

        // Sent on every path. If this send itself throws (for example, the connection dropped),
        // the exception leaves the handler uncaught.
        await _hubConnection.SendAsync("ReceiveClientResponse", new ClientMethodResponse
        {
            CorrelationId = request.CorrelationId,
            Data = responseData
        });
    }

    /// <summary>
    /// Activates the app with a code: sends it to the hub, stores the returned data-key checksums
    /// and maps the server access level to a local app mode, updates the stored timestamp, resets
    /// the order/inquiry page state and reloads GlobalData. A null OkObject on an OK result throws
    /// and ends in the catch, which reports it as offline.
    /// </summary>
    public async Task<ReturnValue__OK_Error> ActivateClientAsync_ByCode(string sCode)
    {
        try
        {
            ReturnValue_Property__OK_Error<AINStatus> response = await SEND_FROM_CLIENT__FOR_HUB_Activate_ByCode(sCode);

            // A hub-side refusal and a failed invoke both arrive here as ERROR, because
            // SEND_FROM_CLIENT__FOR_HUB_Activate_ByCode turns exceptions into ERROR results.
            if (response.Result == ResultEnum__OK_Error.ERROR)
            {
                string sTmp = "Nelze aktivovat aplikaci " + response.Message;
                _toastService.ShowToast("CHYBA server", sTmp);
                await Log.L.MAsync(sTmp);

                return new ReturnValue__OK_Error
                {
                    Result = ResultEnum__OK_Error.ERROR,
                    Message = sTmp
                };
            }

            // Only a successful reply proves that the hub answered, so the flag is set here and
            // not before the call.
            _globalData.IsConnectedToHub = true;

            Dictionary<string, string> _data_keys = response.OkObject.DataKeys!;
            // Stored even when null or empty, so later checksum comparisons in RefreshClientAsync
            // use what this activation returned.
            _globalData.RECEIVED_LOCAL_DATA_KEYS = _data_keys;

            // The file list and the app mode are written only when the server sent at least one
            // key; with none, the local mode stays as it was and control goes straight to the
            // timestamp update.
            if (_data_keys is not null && _data_keys.Count > 0)
            {
                await _secureDataService.SaveFileListAsync(_data_keys);
                // Each server access level maps one-to-one to the local AppUserMode of the same
                // name.
                switch (response.OkObject.AccessLevel)
                {
                    case ASINAccessLevel.public_user:
                        await _secureDataService.UpdateAppModeAsync(AppUserMode.public_user);
                        break;

                    case ASINAccessLevel.basic_user:
                        await _secureDataService.UpdateAppModeAsync(AppUserMode.basic_user);
                        break;

                    case ASINAccessLevel.power_user:
                        await _secureDataService.UpdateAppModeAsync(AppUserMode.power_user);
                        break;

                    case ASINAccessLevel.admin_user:
                        await _secureDataService.UpdateAppModeAsync(AppUserMode.admin_user);
                        break;

                    // An unknown level returns before the timestamp update and the page reset, but
                    // SaveFileListAsync has already stored the new key list.
                    default:
                        return new ReturnValue__OK_Error
                        {
                            Result = ResultEnum__OK_Error.ERROR,
                            Message = "Neznámá práva"
                        };
                }
            }

            // Saved whether or not keys came back, so the timestamp always follows the last
            // successful activation.
            await _secureDataService.UpdateTimestampAsync(response.OkObject.TimeStamp);
            Console.WriteLine($"Timestamp updated to {response.OkObject.TimeStamp}.");

            // Clears the values carried over from a previous inquiry or order, so the first form
            // shown after activation starts empty.
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo = string.Empty;
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo = string.Empty;
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK = string.Empty;
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniOZ = string.Empty;
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_jmenoOZ = string.Empty;
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_datumOZ = null;
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_poznamka = string.Empty; // reset poznámky při každém načtení
            // The requested due date defaults to 14 days after the current local time.
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_PozadovaneDatumSplatnosti = DateTime.Now.Add(TimeSpan.FromDays(14));

            _toastService.ShowToast("INFO", "Načítánínových údajů");

            // AppReadyType tells RELoadActivationData which kind of reload is under way; it must
            // be set before the reload call.
            _globalData.AppReadyType = AppReadyType.AKTIVACE_UZIVATELE;
            await _globalData.RELoadActivationData("company-info/");

            return new ReturnValue__OK_Error
            {
                Result = ResultEnum__OK_Error.OK
            };

        }
        catch (Exception ex)
        {
            // Every exception, including ones thrown by the storage and reload calls, is reported
            // as offline and clears the connection flag.
            _toastService.ShowToast("Chyba", "Offline, nelze aktivovat aplikaci, připojte se k internetu.");
            await Log.L.MAsync("Nelze přepnout zákazníka, zkontrolujte připojeník internetu.: " + ex.Message);

            // offline je offline..
            _globalData.IsConnectedToHub = false;

            return new ReturnValue__OK_Error
            {
                Result = ResultEnum__OK_Error.ERROR,
                Message = "Offline, nelze aktivovat aplikaci, připojte se k internetu " + ex.Message
            };
        }

    }

    /// <summary>
    /// Activation by e-mail: same flow as ActivateClientAsync_ByCode, except it does not reset the
    /// page state and reports failure as No with a fixed message (the server's reason goes only to
    /// the toast and the log).
    /// </summary>
    public async Task<ReturnValues__OK_No> ActivateClientAsync_ByEmail(string sEmail)
    {
        try
        {
            ReturnValue_Property__OK_Error<AINStatus> response = await SEND_FROM_CLIENT__FOR_HUB_Activate_ByEmail(sEmail);

            // ERROR covers both a hub refusal and a failed invoke.
            if (response.Result == ResultEnum__OK_Error.ERROR)
            {
                _toastService.ShowToast("CHYBA server", "Nelze aktivovat aplikaci " + response.Message);
                await Log.L.MAsync("Failed to activate app. Reason: " + response.Message);

                return new ReturnValues__OK_No
                {
                    Result = ResultEnum__OK_No.No,
                    Message = "Nepovedlo se aktivovat aplikaci"
                };
            }

            // tady není nejasné jestli je přihlášen nebo není, nevím, není potřeba kontolovat
            // prostě někdo se chtěl aktivovat a teď bych si zkusil obnovit data aby byl aktuální
            // co nejvíc to jde.
            _globalData.IsConnectedToHub = true;

            // Unlike the code path, no null-forgiving operator is used here, but a null OkObject
            // still throws and ends in the catch.
            Dictionary<string, string>? _data_keys = response.OkObject.DataKeys;
            _globalData.RECEIVED_LOCAL_DATA_KEYS = _data_keys;

            if (_data_keys is not null && _data_keys.Count > 0)
            {
                await _secureDataService.SaveFileListAsync(_data_keys);
                // There is no default case: an unknown access level keeps the current app mode and
                // activation still reports OK.
                switch (response.OkObject.AccessLevel)
                {
                    case ASINAccessLevel.public_user:
                        await _secureDataService.UpdateAppModeAsync(AppUserMode.public_user);
                        break;

                    case ASINAccessLevel.basic_user:
                        await _secureDataService.UpdateAppModeAsync(AppUserMode.basic_user);
                        break;

                    case ASINAccessLevel.power_user:
                        await _secureDataService.UpdateAppModeAsync(AppUserMode.power_user);
                        break;

                    case ASINAccessLevel.admin_user:
                        await _secureDataService.UpdateAppModeAsync(AppUserMode.admin_user);
                        break;
                }
            }

            await _secureDataService.UpdateTimestampAsync(response.OkObject.TimeStamp);
            Console.WriteLine($"Timestamp updated to {response.OkObject.TimeStamp}.");

            _toastService.ShowToast("INFO", "Reload DATA ActivateClient");

            // Reloads into the company-info route with the same AppReadyType as a code activation.
            _globalData.AppReadyType = AppReadyType.AKTIVACE_UZIVATELE;
            await _globalData.RELoadActivationData("company-info/");

            return new ReturnValues__OK_No
            {
                Result = ResultEnum__OK_No.OK
            };

        }
        catch (Exception ex)
        {
            _toastService.ShowToast("Chyba", "Offline, nelze aktivovat aplikaci, připojte se k internetu.");
            await Log.L.MAsync("Error during client registration: " + ex.Message);

            // offline je offline..
            _globalData.IsConnectedToHub = false;

            // Any exception ends as No with the same fixed message as a server refusal, after the
            // connection flag is cleared.
            return new ReturnValues__OK_No
            {
                Result = ResultEnum__OK_No.No,
                Message = "Nepovedlo se aktivovat aplikaci"
            };
        }
    }

    /// <summary>
    /// Deactivates by sending the activation code X-DEACTIVATE through the normal activate request.
    /// Success requires the server to return public_user whenever it returns keys; GlobalData is
    /// then reset and navigates to the given route.
    /// </summary>
    public async Task<ReturnValue__OK_Error> DeactivateClientAsync(string OnSuccesNAvigateTo)
    {
        try
        {
            // Deactivation has no hub message of its own; the hub reads the code in the regular
            // Activate payload.
            ReturnValue_Property__OK_Error<AINStatus> response = await SEND_FROM_CLIENT__FOR_HUB_Activate_ByCode("X-DEACTIVATE");

            if (response.Result == ResultEnum__OK_Error.ERROR)
            {
                _toastService.ShowToast("CHYBA server", "Nelze deaktivovat aplikaci " + response.Message);
                await Log.L.MAsync("Failed to deactivate app. Reason: " + response.Message);

                return new ReturnValue__OK_Error
                {
                    Result = ResultEnum__OK_Error.ERROR,
                    Message = "Nelze deaktivovat aplikaci " + response.Message
                };
            }

            // tady není nejasné jestli je přihlášen nebo není, nevím, není potřeba kontolovat
            // prostě někdo se chtěl aktivovat a teď bych si zkusil obnovit data aby byl aktuální
            // co nejvíc to jde.
            _globalData.IsConnectedToHub = true;

            Dictionary<string, string>? _data_keys = response.OkObject.DataKeys;
            _globalData.RECEIVED_LOCAL_DATA_KEYS = _data_keys;
            // With no keys returned, the access-level check is skipped and deactivation goes
            // ahead.
            if (_data_keys is not null && _data_keys.Count > 0)
            {
                await _secureDataService.SaveFileListAsync(_data_keys);
                // Only public_user counts as deactivated; any other level, known or not, returns
                // an error and leaves GlobalData as it is, although the key list has already been
                // saved.
                switch (response.OkObject.AccessLevel)
                {
                    case ASINAccessLevel.public_user:
                        await _secureDataService.UpdateAppModeAsync(AppUserMode.public_user);
                        break;
                    case ASINAccessLevel.basic_user:
                    case ASINAccessLevel.power_user:
                    case ASINAccessLevel.admin_user:
                    default:
                        _toastService.ShowToast("CHYBA server", "Nelze deaktivovat aplikaci Vnitřní chyba");
                        await Log.L.MAsync("Failed to deactivate app. Reason: Inner Error");

                        return new ReturnValue__OK_Error
                        {
                            Result = ResultEnum__OK_Error.ERROR,
                            Message = "Nelze deaktivovat aplikaci Vnitřní chyba"
                        };
                }
            }

            await _secureDataService.UpdateTimestampAsync(response.OkObject.TimeStamp);
            Console.WriteLine($"Timestamp updated to {response.OkObject.TimeStamp}.");


            _toastService.ShowToast("INFO", "Reload DATA ActivateClient");

            // DEAKTIVACE plus ResetActivationData, rather than RELoadActivationData, clears the
            // activation state instead of reloading it.
            _globalData.AppReadyType = AppReadyType.DEAKTIVACE;
            await _globalData.ResetActivationData(OnSuccesNAvigateTo);
            return new ReturnValue__OK_Error
            {
                Result = ResultEnum__OK_Error.OK
            };
        }
        catch (Exception ex)
        {
            _toastService.ShowToast("Chyba", "Offline, nelze aktivovat aplikaci, připojte se k internetu.");
            await Log.L.MAsync("Error during client registration: " + ex.Message);

            // offline je offline..
            _globalData.IsConnectedToHub = false;

            return new ReturnValue__OK_Error
            {
                Result = ResultEnum__OK_Error.ERROR,
                Message = "Offline, nelze aktivovat aplikaci, připojte se k internetu."
            };
        }
    }

    /// <summary>
    /// Builds the key used in the DataKeys checksum map; company key "ABC" gives
    /// "welrovel_company_ABC.json".
    /// </summary>
    private string GET_welrovel_company_xxxx_json(string sCompanyKey)
    {
        return "welrovel_company_" + sCompanyKey + ".json";
    }

    /// <summary>
    /// User key "U1" gives "welrovel_user_U1.json", looked up the same way.
    /// </summary>
    private string GET_welrovel_user_xxxx_json(string sUserKEy)
    {
        return "welrovel_user_" + sUserKEy + ".json";
    }

    /// <summary>
    /// Refreshes the current company or basic user: asks the hub to switch to the same codes, then
    /// reloads data only when the checksum of the matching data file changed. When the company code
    /// is blank, the basic user code decides instead.
    /// </summary>
    public async Task<ReturnValue__OK_Error> RefreshClientAsync(string sCOMPANY_CODE, string sBASICUSER_CODE, string OnSuccesNAvigateTo)
    {
        try
        {
            ReturnValue_Property__OK_Error<AINStatus> response = await SEND_FROM_CLIENT__FOR_HUB_Switch(sCOMPANY_CODE, sBASICUSER_CODE);

            if (response.Result == ResultEnum__OK_Error.ERROR)
            {
                string sTmp = "Nelze přepnout zákazníka " + response.Message;
                _toastService.ShowToast("CHYBA server", sTmp);
                await Log.L.MAsync(sTmp);

                return new ReturnValue__OK_Error
                {
                    Result = ResultEnum__OK_Error.ERROR,
                    Message = sTmp
                };
            }

            // Pokud dojde sem, máme připojení a hvralizme bylo kontrolováno
            _globalData.IsConnectedToHub = true;


            // tady nemusíme ukládat nová data, protože v případě, že prostě jen refrešujeme aplikaci
            // přes zeleý knoflík pak je nepotřebuje, tam jsou ty data konstantní.


            // smysl kontrolovat CHECKSUMU je v tom, že pokud server pošle stejný checksum dat
            // jaký už máme, pak je nechceme opětovně načítat a přepisovat do souboru.
            // Bude to dělat problémy, bude to pomalé.

            // tady je kontrola jestliže BASICUSER_CODE je zadaný a welrovel_user_xxxx.json un je stejný 
            // jako ten v server returned, pak je to false 
            string sSWITCH_COMPANY_json = GET_welrovel_company_xxxx_json(sCOMPANY_CODE);
            // Built even when sBASICUSER_CODE is blank; it is only looked up when no company code
            // is given.
            string sSWITCH_USER_json = GET_welrovel_user_xxxx_json(sBASICUSER_CODE);

            // The company check takes precedence: with a company code given, the user checksum is
            // never compared, so at most one of the two flags below can become true.
            bool bCompanyCodeGiven = !string.IsNullOrWhiteSpace(sCOMPANY_CODE);
            bool bCompanyChecksumDiffers = false;
            bool bUserChecksumDiffers = false;

            Dictionary<string, string>? _data_keys = response.OkObject.DataKeys;

            // A file counts as changed only when both the new and the stored key maps contain it
            // with different checksums. A file new on the server or missing locally counts as
            // unchanged and ends in "no new data". Example: stored "welrovel_company_ABC.json" =
            // "a1"; the server sends "a2", so data reloads; the server sends "a1", so nothing
            // reloads. A null key map on either side throws here and the catch reports it as a
            // connection problem.
            if (bCompanyCodeGiven)
            {
                if (_data_keys.ContainsKey(sSWITCH_COMPANY_json))
                {
                    string sChecksum_NEW = _data_keys[sSWITCH_COMPANY_json];

                    if (_globalData.RECEIVED_LOCAL_DATA_KEYS.ContainsKey(sSWITCH_COMPANY_json))
                    {
                        string sChecksum_OLD = _globalData.RECEIVED_LOCAL_DATA_KEYS[sSWITCH_COMPANY_json];
                        bCompanyChecksumDiffers = sChecksum_NEW != sChecksum_OLD;
                    }
                }
            }
            else
            {
                if (_data_keys.ContainsKey(sSWITCH_USER_json))
                {
                    string sChecksum_NEW = _data_keys[sSWITCH_USER_json];

                    if (_globalData.RECEIVED_LOCAL_DATA_KEYS.ContainsKey(sSWITCH_USER_json))
                    {
                        string sChecksum_OLD = _globalData.RECEIVED_LOCAL_DATA_KEYS[sSWITCH_USER_json];
                        bUserChecksumDiffers = sChecksum_NEW != sChecksum_OLD;
                    }
                }
            }



            // The company branch also re-selects ACTIVE_CompanyItem; the user branch below does
            // the same saving and reload but leaves the active company alone.
            if (bCompanyChecksumDiffers)
            {
                // The new key map replaces the stored one only when data is reloaded, so after a
                // "no new data" result the next refresh still compares against the older
                // checksums.
                _globalData.RECEIVED_LOCAL_DATA_KEYS = _data_keys;

                if (_data_keys is not null && _data_keys.Count > 0)
                {
                    await _secureDataService.SaveFileListAsync(_data_keys);
                }

                // In the "no new data" case the timestamp is left unchanged.
                await _secureDataService.UpdateTimestampAsync(response.OkObject.TimeStamp);
                Console.WriteLine($"Timestamp updated to {response.OkObject.TimeStamp}.");

                _toastService.ShowToast("INFO", "Aktualizuji data");

                // musí se projít listy CompanyItem 
                //    a najít ten s ID, které je přislušné tomu 

                // vezmu prvně vyberu vše co je pod sCOMPANY_CODE
                // a z to prvku to první element ACTIVE_CompanyItem, protože je to není null
                // pak nastavím jako das aktivní v _globalData
                var foundActiveCompanyItem = _globalData.COMPANIES_LIST.Where(item => item.COMPANY_KEY == sCOMPANY_CODE! ).FirstOrDefault();
                // Looked up in the COMPANIES_LIST held before the reload; with no match the
                // previous active company stays selected.
                if (foundActiveCompanyItem != null)
                {
                    _globalData.ACTIVE_CompanyItem = foundActiveCompanyItem;
                }
                 
                _globalData.AppReadyType = AppReadyType.AKTUALIZACE_DAT;
                await _globalData.RELoadActivationData(OnSuccesNAvigateTo);
                return new ReturnValue__OK_Error
                {
                    Result = ResultEnum__OK_Error.OK
                };
            }
            else if (bUserChecksumDiffers)
            {
                // Same persistence steps as the company branch, without touching
                // ACTIVE_CompanyItem.
                _globalData.RECEIVED_LOCAL_DATA_KEYS = _data_keys;

                if (_data_keys is not null && _data_keys.Count > 0)
                {
                    await _secureDataService.SaveFileListAsync(_data_keys);
                }

                await _secureDataService.UpdateTimestampAsync(response.OkObject.TimeStamp);
                Console.WriteLine($"Timestamp updated to {response.OkObject.TimeStamp}.");

                _toastService.ShowToast("INFO", "Aktualizuji data");

                _globalData.AppReadyType = AppReadyType.AKTUALIZACE_DAT;
                await _globalData.RELoadActivationData(OnSuccesNAvigateTo);
                return new ReturnValue__OK_Error
                {
                    Result = ResultEnum__OK_Error.OK
                };
            }
            else
            {
                // OK is returned even though nothing was saved or reloaded, so callers cannot tell
                // this case from a reload by the result alone.
                _toastService.ShowToast("Info", "Žádná nová data.");

                return new ReturnValue__OK_Error
                {
                    Result = ResultEnum__OK_Error.OK
                };
            }
        }
        catch (Exception ex)
        {
            // A null key map, a failed save or a failed reload all end here and are reported as a
            // connection problem.
            _toastService.ShowToast("Chyba", "Nelze aktualizovat data, zkontrolujte připojení k internetu.");
            await Log.L.MAsync("Nelze přepnout zákazníka, zkontrolujte připojení k internetu.: " + ex.Message);

            // offline je offline..
            _globalData.IsConnectedToHub = false;

            return new ReturnValue__OK_Error
            {
                Result = ResultEnum__OK_Error.ERROR,
                Message = "Nelze přepnout zákazníka, zkontrolujte připojeník internetu.: " + ex.Message
            };
        }

    }



    /// <summary>
    /// Registers this installation with the hub after every start or reconnect, then stores the
    /// returned keys, app mode and timestamp and reloads GlobalData. Errors are shown or logged and
    /// never thrown, so the connection handlers can await it.
    /// </summary>
    private async Task RegisterAppModeAsync()
    {
        try
        {
            ReturnValue_Property__OK_Error<AINStatus> response = await SEND_FROM_CLIENT__FOR_HUB_ConnectAsClient();

            // Also covers the Guid.Empty installation id guard in
            // SEND_FROM_CLIENT__FOR_HUB_ConnectAsClient and a failed invoke, each shown as a toast
            // with the message.
            if (response.Result == ResultEnum__OK_Error.ERROR)
            {
                _toastService.ShowToast("CHYBA", response.Message ?? "");
                await Log.L.MAsync("Failed to register. Reason: " + response.Message);
                return;
            }

            _globalData.IsConnectedToHub = true;

            // The only path in this class that checks OkObject for null; it is reported to Sentry
            // at Info level and nothing is stored.
            if (response.OkObject == null)
            {
                SentrySdk.CaptureMessage("RegisterAppModeAsync: response.OkObject is null", SentryLevel.Info);
                _toastService.ShowToast("CHYBA", "odpověď aktivace je null");
                await Log.L.MAsync("Failed to register. null response");
                return;
            }

            Dictionary<string, string>? _data_keys = response.OkObject.DataKeys;
            _globalData.RECEIVED_LOCAL_DATA_KEYS = _data_keys;

            if (_data_keys is not null && _data_keys.Count > 0)
            {
                await _secureDataService.SaveFileListAsync(_data_keys);
                // No default case: an unknown access level leaves the app mode as it was.
                switch (response.OkObject.AccessLevel)
                {
                    case ASINAccessLevel.public_user:
                        await _secureDataService.UpdateAppModeAsync(AppUserMode.public_user);
                        break;
                    case ASINAccessLevel.basic_user:
                        await _secureDataService.UpdateAppModeAsync(AppUserMode.basic_user);
                        break;
                    case ASINAccessLevel.power_user:
                        await _secureDataService.UpdateAppModeAsync(AppUserMode.power_user);
                        break;
                    case ASINAccessLevel.admin_user:
                        await _secureDataService.UpdateAppModeAsync(AppUserMode.admin_user);
                        break;
                }
            }

            await _secureDataService.UpdateTimestampAsync(response.OkObject.TimeStamp);
            Console.WriteLine($"Timestamp updated to {response.OkObject.TimeStamp}.");

            _toastService.ShowToast("INFO", "Reload DATA RegisterClient");

            // Registration counts as a data update, not an activation, so the reload runs as
            // AKTUALIZACE_DAT.
            _globalData.AppReadyType = AppReadyType.AKTUALIZACE_DAT;
            await _globalData.RELoadActivationData("company-info/");
        }
        catch (Exception ex)
        {
            // Exceptions from storage or reload are logged without a toast, and the connection
            // flag is cleared so the timer tries again.
            await Log.L.MAsync("Error during client registration: " + ex.Message);

            // offline je offline..
            _globalData.IsConnectedToHub = false;
        }
    }

    /// <summary>
    /// Sends one chat message and reports the outcome to the user; the hub answer is reduced to OK
    /// or ERROR.
    /// </summary>
    public async Task<ReturnValue__OK_Error> SendChatMessage(ChatMessage_DTO chatmessage)
    {
        try
        {
            var response = await SEND_FROM_CLIENT__FOR_HUB_ChatMessage(chatmessage);

            if (response.Result == ResultEnum__OK_Error.ERROR)
            {
                string sTmp = "Nelze odeslat zprávu " + response.Message;
                _toastService.ShowToast("CHYBA server", sTmp);
                await Log.L.MAsync(sTmp);

                return new ReturnValue__OK_Error
                {
                    Result = ResultEnum__OK_Error.ERROR,
                    Message = sTmp
                };
            }

            // A successful send proves that the connection works, so the flag is set again.
            _globalData.IsConnectedToHub = true; 

            return new ReturnValue__OK_Error
            {
                Result = ResultEnum__OK_Error.OK
            };
        }
        catch (Exception ex)
        {
            // SEND_FROM_CLIENT__FOR_HUB_ChatMessage already turns invoke failures into ERROR, so
            // this catch handles only exceptions from the toast or the logging.
            _toastService.ShowToast("Chyba", "Nelze odeslat zprávu, zkontrolujte připojení k internetu.");
            await Log.L.MAsync("Nelze odeslat zprávu, zkontrolujte připojení k internetu.: " + ex.Message);

            // offline je offline..
            _globalData.IsConnectedToHub = false;

            return new ReturnValue__OK_Error
            {
                Result = ResultEnum__OK_Error.ERROR,
                Message = "Nelze odeslat zprávu, zkontrolujte připojení k internetu.: " + ex.Message
            };
        }

    }

    /// <summary>
    /// Switches to another company and user: always stores the returned keys and timestamp, clears
    /// the active order, selects the company from COMPANIES_LIST and reloads GlobalData with
    /// PREPNUTI_FIRMY, without the checksum comparison that RefreshClientAsync makes.
    /// </summary>
    public async Task<ReturnValue__OK_Error> SwitchClientAsync(string sCompany_KEY, string sUser_KEY, string OnsuccesNavigateTo)
    {
        try
        {
            ReturnValue_Property__OK_Error<AINStatus> response = await SEND_FROM_CLIENT__FOR_HUB_Switch(sCompany_KEY, sUser_KEY);

            if (response.Result == ResultEnum__OK_Error.ERROR)
            {
                string sTmp = "Nelze přepnout zákazníka " + response.Message;
                _toastService.ShowToast("CHYBA server", sTmp);
                await Log.L.MAsync(sTmp);

                return new ReturnValue__OK_Error
                {
                    Result = ResultEnum__OK_Error.ERROR,
                    Message = sTmp
                };
            }


            // Pokud dojde sem, máme připojení a hvralizme bylo kontrolováno
            _globalData.IsConnectedToHub = true;


            Dictionary<string, string>? _data_keys = response.OkObject.DataKeys;
            // Replaced unconditionally, unlike RefreshClientAsync, so the next refresh compares
            // against the data of the company switched to.
            _globalData.RECEIVED_LOCAL_DATA_KEYS = _data_keys;
            if (_data_keys is not null && _data_keys.Count > 0)
            {
                await _secureDataService.SaveFileListAsync(_data_keys);
            }

            await _secureDataService.UpdateTimestampAsync(response.OkObject.TimeStamp);
            Console.WriteLine($"Timestamp updated to {response.OkObject.TimeStamp}.");

            // The active order belongs to the previous customer, so it is cleared before the
            // reload.
            _storeDataService.ACTIVE_ORDER_Clear();

            _toastService.ShowToast("INFO", "Přepínám koncového uživatele");

            // tady se načítá logo 
            var foundActiveCompanyItem = _globalData.COMPANIES_LIST.Where(item => item.COMPANY_KEY == sCompany_KEY!).FirstOrDefault();
            // With no match in COMPANIES_LIST, the previous company item remains active even
            // though the data was switched.
            if (foundActiveCompanyItem != null)
            {
                _globalData.ACTIVE_CompanyItem = foundActiveCompanyItem;
            }


            // Must be set before RELoadActivationData, which receives the route to open on
            // success.
            _globalData.AppReadyType = AppReadyType.PREPNUTI_FIRMY;
            await _globalData.RELoadActivationData(OnsuccesNavigateTo);
            return new ReturnValue__OK_Error
            {
                Result = ResultEnum__OK_Error.OK
            };

        }
        catch (Exception ex)
        {
            _toastService.ShowToast("Chyba", "Nelze přepnout zákazníka, zkontrolujte připojení k internetu.");
            await Log.L.MAsync("Nelze přepnout zákazníka, zkontrolujte připojení k internetu.: " + ex.Message);

            // offline je offline..
            _globalData.IsConnectedToHub = false;

            return new ReturnValue__OK_Error
            {
                Result = ResultEnum__OK_Error.ERROR,
                Message = "Nelze přepnout zákazníka, zkontrolujte připojení k internetu.: " + ex.Message
            };
        }
    }

    /// <summary>
    /// Wraps a chat message with the three GUIDs and the protocol revision and sends it as
    /// FROM_CLIENT__FOR_HUB__ChatMessage; any invoke failure becomes an ERROR result with the
    /// exception text.
    /// </summary>
    public async Task<ReturnValue__OK_Error> SEND_FROM_CLIENT__FOR_HUB_ChatMessage(ChatMessage_DTO chatmessageDTO)
    {
        DATA_FROM_CLIENT__FOR_HUB_ChatMessage client_in_data = new DATA_FROM_CLIENT__FOR_HUB_ChatMessage
        {
            _GUID_Activation = _globalData.InstallationId,
            _GUID_Active = _globalData.ActiveGuid,
            _GUID_Next = _globalData.NextGuid,
            Version = "1.0.0",    // revize protokolu

            ChatMessage = chatmessageDTO
        };

        try
        {
            // The reply is read as the AINStatus result type and returned as the plain OK/Error
            // result it is assigned to.
            var response = await _hubConnection.InvokeAsync<ReturnValue_Property__OK_Error<AINStatus>>(
                "InvokeServerMethod",
                HubMethodType.FROM_CLIENT__FOR_HUB__ChatMessage, client_in_data);

            return response;
        }
        catch (Exception ex)
        {
            return new ReturnValue__OK_Error
            {
                Result = ResultEnum__OK_Error.ERROR,
                Message = ex.Message
            };
        }
    }

    /// <summary>
    /// Sends a company's internal note; the numeric company id is sent as its decimal string, so 42
    /// goes out as "42".
    /// </summary>
    public async Task<ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_STATE_JSON>> SEND_FROM_CLIENT__FOR_SERVER_UPDATE_COMPANY_NOTE_INTERNAL(int iPOHODA_Company_ID, string CompanyNoteContent)
    {

        DATA_COMPANY_INTERNAL_NOTE_EDIT_DATA client_in_data = new DATA_COMPANY_INTERNAL_NOTE_EDIT_DATA
        {
            POHODA_ID_Firmy = iPOHODA_Company_ID.ToString(),
            CompanyInternalNote = CompanyNoteContent
        };


        // This envelope carries the three GUIDs but, unlike the activation payloads, no protocol
        // revision.
        DATA_COMPANY_INTERNAL_NOTE_EDIT DTO = new DATA_COMPANY_INTERNAL_NOTE_EDIT
        {
            _GUID_Activation = _globalData.InstallationId,
            _GUID_Active = _globalData.ActiveGuid,
            _GUID_Next = _globalData.NextGuid,
            DATA = client_in_data
        };

        try
        {
            var response = await _hubConnection.InvokeAsync<ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_STATE_JSON>>(
                "InvokeServerMethod",
                HubMethodType.FROM_CLIENT__FOR_HUB__CompanyInternalNoteEdit, DTO);

            return response;
        }
        catch (Exception ex)
        {
            return new ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_STATE_JSON>
            {
                Result = ResultEnum__OK_Error.ERROR,
                Message = ex.Message
            };
        }
    }

    /// <summary>
    /// Builds the registration request used by RegisterAppModeAsync, sent through
    /// InvokeServerMethod as ConnectAsClient.
    /// </summary>
    private async Task<ReturnValue_Property__OK_Error<AINStatus>> SEND_FROM_CLIENT__FOR_HUB_ConnectAsClient()
    {
        // When InstallationId is Guid.Empty, the hub is not contacted and an ERROR result is
        // returned at once.
        if (_globalData.InstallationId == Guid.Empty)
        {
            return new ReturnValue_Property__OK_Error<AINStatus>
            {
                Result = ResultEnum__OK_Error.ERROR,
                Message = "Není inicializován identifikátor aplikace"
            };
        }

        DATA_FROM_CLIENT__FOR_HUB__ConnectAsClient client_in_data = new DATA_FROM_CLIENT__FOR_HUB__ConnectAsClient
        {
            _GUID_Activation = _globalData.InstallationId,
            _GUID_Active = _globalData.ActiveGuid,
            _GUID_Next = _globalData.NextGuid,
            Version = "1.0.0"    // revize protokolu
        };

        try
        {
            var response = await _hubConnection.InvokeAsync<ReturnValue_Property__OK_Error<AINStatus>>(
                "InvokeServerMethod",
                HubMethodType.FROM_CLIENT__FOR_HUB__ConnectAsClient, client_in_data);

            return response;
        }
        catch (Exception ex)
        {
            return new ReturnValue_Property__OK_Error<AINStatus>
            {
                Result = ResultEnum__OK_Error.ERROR,
                Message = ex.Message
            };
        }
    }

    /// <summary>
    /// Sends one queued inquiry. Its own reference GUID travels beside the session GUIDs, and the
    /// reply carries a document number and a status that CheckAndSendPendingInquiriesAsync writes
    /// back into the stored item.
    /// </summary>
    public async Task<ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_GUID_JSON>> SEND_FROM_CLIENT__FOR_HUB_Inquiry(OBJEDNAVKAPOPTAVKA_SEND_State _inquiry)
    {
        DATA_OBJEDNAVKAPOPTAVKA_SEND_State_GUIDs_Reference client_in_data = new DATA_OBJEDNAVKAPOPTAVKA_SEND_State_GUIDs_Reference
        {
            Version = "1.0.0",    // revize protokolu

            _GUID_Active = _globalData.ActiveGuid,
            _GUID_Activation = _globalData.InstallationId,
            _GUID_Next = _globalData.NextGuid,
            _GUID_ReferenceNumber = _inquiry.OBJEDNAVKAPOPTAVKA_reference,

            DATA = _inquiry
        };

        try
        {
            var response = await _hubConnection.InvokeAsync<ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_GUID_JSON>>(
                "InvokeServerMethod",
                HubMethodType.FROM_CLIENT__FOR_HUB__Inquiry, client_in_data);

            return response;
        }
        catch (Exception ex)
        {
            return new ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_GUID_JSON>
            {
                Result = ResultEnum__OK_Error.ERROR,
                Message = ex.Message
            };
        }
    }

    /// <summary>
    /// Same envelope as SEND_FROM_CLIENT__FOR_HUB_Inquiry, sent with the Order method type.
    /// </summary>
    public async Task<ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_GUID_JSON>> SEND_FROM_CLIENT__FOR_HUB_Order(OBJEDNAVKAPOPTAVKA_SEND_State _order)
    {
        DATA_OBJEDNAVKAPOPTAVKA_SEND_State_GUIDs_Reference client_in_data = new DATA_OBJEDNAVKAPOPTAVKA_SEND_State_GUIDs_Reference
        {
            Version = "1.0.0",    // revize protokolu

            _GUID_Active = _globalData.ActiveGuid,
            _GUID_Activation = _globalData.InstallationId,
            _GUID_Next = _globalData.NextGuid,
            _GUID_ReferenceNumber = _order.OBJEDNAVKAPOPTAVKA_reference,

            DATA = _order
        };

        try
        {
            var response = await _hubConnection.InvokeAsync<ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_GUID_JSON>>(
                "InvokeServerMethod",
                HubMethodType.FROM_CLIENT__FOR_HUB__Order, client_in_data);

            return response;
        }
        catch (Exception ex)
        {
            return new ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_GUID_JSON>
            {
                Result = ResultEnum__OK_Error.ERROR,
                Message = ex.Message
            };
        }
    }

    /// <summary>
    /// Activation by code and activation by e-mail share the Activate method type and the payload
    /// class; only the filled field differs, ActivationCode here.
    /// </summary>
    public async Task<ReturnValue_Property__OK_Error<AINStatus>> SEND_FROM_CLIENT__FOR_HUB_Activate_ByCode(string sCode)
    {
        DATA_FROM_CLIENT__FOR_HUB__Activate client_in_data = new DATA_FROM_CLIENT__FOR_HUB__Activate
        {
            _GUID_Activation = _globalData.InstallationId,
            _GUID_Active = _globalData.ActiveGuid,
            _GUID_Next = _globalData.NextGuid,
            Version = "1.0.0",    // revize protokolu


            ActivationCode = sCode
        };

        try
        {
            var response = await _hubConnection.InvokeAsync<ReturnValue_Property__OK_Error<AINStatus>>(
                "InvokeServerMethod",
                HubMethodType.FROM_CLIENT__FOR_HUB__Activate, client_in_data);

            return response;
        }
        catch (Exception ex)
        {
            return new ReturnValue_Property__OK_Error<AINStatus>
            {
                Result = ResultEnum__OK_Error.ERROR,
                Message = ex.Message
            };
        }
    }

    /// <summary>
    /// Fills ActivationEmail instead of ActivationCode; the rest of the payload matches the code
    /// variant.
    /// </summary>
    public async Task<ReturnValue_Property__OK_Error<AINStatus>> SEND_FROM_CLIENT__FOR_HUB_Activate_ByEmail(string sEmail)
    {
        DATA_FROM_CLIENT__FOR_HUB__Activate client_in_data = new DATA_FROM_CLIENT__FOR_HUB__Activate
        {
            _GUID_Activation = _globalData.InstallationId,
            _GUID_Active = _globalData.ActiveGuid,
            _GUID_Next = _globalData.NextGuid,
            Version = "1.0.0",    // revize protokolu

            ActivationEmail = sEmail
        };

        try
        {
            var response = await _hubConnection.InvokeAsync<ReturnValue_Property__OK_Error<AINStatus>>(
                "InvokeServerMethod",
                HubMethodType.FROM_CLIENT__FOR_HUB__Activate, client_in_data);

            return response;
        }
        catch (Exception ex)
        {
            return new ReturnValue_Property__OK_Error<AINStatus>
            {
                Result = ResultEnum__OK_Error.ERROR,
                Message = ex.Message
            };
        }
    }




    /// <summary>
    /// Used by both SwitchClientAsync and RefreshClientAsync; UserCode is always sent empty, and
    /// the company and basic user codes are passed through unchanged, blank values included.
    /// </summary>
    public async Task<ReturnValue_Property__OK_Error<AINStatus>> SEND_FROM_CLIENT__FOR_HUB_Switch(string sCompanyCode, string sBasicUserCode)
    {
        DATA_FROM_CLIENT__FOR_HUB__Switch client_in_data = new DATA_FROM_CLIENT__FOR_HUB__Switch
        {
            _GUID_Activation = _globalData.InstallationId,
            _GUID_Active = _globalData.ActiveGuid,
            _GUID_Next = _globalData.NextGuid,
            Version = "1.0.0",    // revize protokolu

            UserCode = string.Empty,
            CompanyCode = sCompanyCode,
            BasicUserCode = sBasicUserCode
        };

        try
        {
            var response = await _hubConnection.InvokeAsync<ReturnValue_Property__OK_Error<AINStatus>>(
                "InvokeServerMethod",
                HubMethodType.FROM_CLIENT__FOR_HUB__Switch, client_in_data);

            return response;
        }
        catch (Exception ex)
        {
            return new ReturnValue_Property__OK_Error<AINStatus>
            {
                Result = ResultEnum__OK_Error.ERROR,
                Message = ex.Message
            };
        }
    }

    /// <summary>
    /// Sends a sales representative's decision on an inquiry, stamped with the client's local time
    /// at send, inside the GUID envelope.
    /// </summary>
    public async Task<ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_STATE_JSON>> SEND_FROM_CLIENT__FOR_SERVER_INQUIRY_OZ_STATE(string POPTAVKA_POHODA_ID, bool OZ_SCHVALENO, string OZ_Vyjadreni, string OZ_Name, string OZ_Comment_Internal)
    {
        POPTAVKA_SEND_Inquiry_OZ_State client_in_data = new POPTAVKA_SEND_Inquiry_OZ_State
        {
            OBJEDNAVKAPOPTAVKA_POHODA_ID = POPTAVKA_POHODA_ID,
            OBJEDNAVKAPOPTAVKA_Confirmed = OZ_SCHVALENO,
            OBJEDNAVKAPOPTAVKA_Datum = DateTime.Now,
            OBJEDNAVKAPOPTAVKA_Vyjadreni = OZ_Vyjadreni,
            OBJEDNAVKAPOPTAVKA_Vyjadreni_Interni = OZ_Comment_Internal,
            OBJEDNAVKAPOPTAVKA_OZ_Name = OZ_Name
        };


        DATA_OBJEDNAVKAPOPTAVKA_SEND_Inquiry_OZ_State DTO = new DATA_OBJEDNAVKAPOPTAVKA_SEND_Inquiry_OZ_State
        {
            _GUID_Activation = _globalData.InstallationId,
            _GUID_Active = _globalData.ActiveGuid,
            _GUID_Next = _globalData.NextGuid,
            DATA = client_in_data
        };

        try
        {
            var response = await _hubConnection.InvokeAsync<ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_STATE_JSON>>(
                "InvokeServerMethod",
                HubMethodType.FROM_CLIENT__FOR_HUB__Inquiry_OZ_State, DTO);

            return response;
        }
        catch (Exception ex)
        {
            return new ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_STATE_JSON>
            {
                Result = ResultEnum__OK_Error.ERROR,
                Message = ex.Message
            };
        }
    }


    /// <summary>
    /// Sends the customer's confirmation of an inquiry, stamped with the local time at send; there
    /// is no comment or name field here.
    /// </summary>
    public async Task<ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_STATE_JSON>> SEND_FROM_CLIENT__FOR_SERVER_INQUIRY_CUSTOMER_STATE(string POPTAVKA_POHODA_ID, bool CUSTOMER_SCHVALENO)
    {
        POPTAVKA_SEND_Inquiry_Customer_State client_in_data = new POPTAVKA_SEND_Inquiry_Customer_State
        {
            OBJEDNAVKAPOPTAVKA_POHODA_ID = POPTAVKA_POHODA_ID,
            OBJEDNAVKAPOPTAVKA_Confirmed = CUSTOMER_SCHVALENO,
            OBJEDNAVKAPOPTAVKA_Datum = DateTime.Now,
        };


        DATA_OBJEDNAVKAPOPTAVKA_SEND_Poptavka_Customer_State DTO = new DATA_OBJEDNAVKAPOPTAVKA_SEND_Poptavka_Customer_State
        {
            _GUID_Activation = _globalData.InstallationId,
            _GUID_Active = _globalData.ActiveGuid,
            _GUID_Next = _globalData.NextGuid,
            DATA = client_in_data
        };

        try
        {
            var response = await _hubConnection.InvokeAsync<ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_STATE_JSON>>(
                "InvokeServerMethod",
                HubMethodType.FROM_CLIENT__FOR_HUB__Inquiry_Customer_State, DTO);

            return response;
        }
        catch (Exception ex)
        {
            return new ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_STATE_JSON>
            {
                Result = ResultEnum__OK_Error.ERROR,
                Message = ex.Message
            };
        }
    }

    /// <summary>
    /// Order counterpart of the inquiry representative state, with the same fields and the
    /// Order_OZ_State method type.
    /// </summary>
    public async Task<ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_STATE_JSON>> SEND_FROM_CLIENT__FOR_SERVER_ORDER_OZ_STATE(string POPTAVKA_POHODA_ID, bool OZ_SCHVALENO, string OZ_Vyjadreni, string OZ_Name, string OZ_Comment_Internal)
    {
        POPTAVKA_SEND_Order_OZ_State client_in_data = new POPTAVKA_SEND_Order_OZ_State
        {
            OBJEDNAVKAPOPTAVKA_POHODA_ID = POPTAVKA_POHODA_ID,
            OBJEDNAVKAPOPTAVKA_Confirmed = OZ_SCHVALENO,
            OBJEDNAVKAPOPTAVKA_Datum = DateTime.Now,
            OBJEDNAVKAPOPTAVKA_Vyjadreni = OZ_Vyjadreni,
            OBJEDNAVKAPOPTAVKA_Vyjadreni_Interni = OZ_Comment_Internal,
            OBJEDNAVKAPOPTAVKA_OZ_Name = OZ_Name
        };


        DATA_OBJEDNAVKAPOPTAVKA_SEND_Order_OZ_State DTO = new DATA_OBJEDNAVKAPOPTAVKA_SEND_Order_OZ_State
        {
            _GUID_Activation = _globalData.InstallationId,
            _GUID_Active = _globalData.ActiveGuid,
            _GUID_Next = _globalData.NextGuid,
            DATA = client_in_data
        };

        try
        {
            var response = await _hubConnection.InvokeAsync<ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_STATE_JSON>>(
                "InvokeServerMethod",
                HubMethodType.FROM_CLIENT__FOR_HUB__Order_OZ_State, DTO);

            return response;
        }
        catch (Exception ex)
        {
            return new ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_STATE_JSON>
            {
                Result = ResultEnum__OK_Error.ERROR,
                Message = ex.Message
            };
        }
    }

    /// <summary>
    /// Sends the logistics decision on an order, with its public and internal remarks and the
    /// approver's name.
    /// </summary>
    public async Task<ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_STATE_JSON>> SEND_FROM_CLIENT__FOR_SERVER_ORDER_LOGISTIK_STATE(string POPTAVKA_POHODA_ID, bool LOGISTIK_SCHVALENO, string LOGISTIK_Vyjadreni, string LOGISTIK_Name, string LOGISTIK_Vyjadreni_Interni)
    {
        POPTAVKA_SEND_Order_LOGISTIK_State client_in_data = new POPTAVKA_SEND_Order_LOGISTIK_State
        {
            OBJEDNAVKAPOPTAVKA_POHODA_ID = POPTAVKA_POHODA_ID,
            OBJEDNAVKAPOPTAVKA_Confirmed = LOGISTIK_SCHVALENO,
            OBJEDNAVKAPOPTAVKA_Datum = DateTime.Now,
            OBJEDNAVKAPOPTAVKA_Vyjadreni = LOGISTIK_Vyjadreni,
            OBJEDNAVKAPOPTAVKA_Vyjadreni_Interni = LOGISTIK_Vyjadreni_Interni,
            OBJEDNAVKAPOPTAVKA_LOGISTIK_Name = LOGISTIK_Name
        };


        DATA_OBJEDNAVKAPOPTAVKA_SEND_Order_LOGISTIK_State DTO = new DATA_OBJEDNAVKAPOPTAVKA_SEND_Order_LOGISTIK_State
        {
            _GUID_Activation = _globalData.InstallationId,
            _GUID_Active = _globalData.ActiveGuid,
            _GUID_Next = _globalData.NextGuid,
            DATA = client_in_data
        };

        try
        {
            var response = await _hubConnection.InvokeAsync<ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_STATE_JSON>>(
                "InvokeServerMethod",
                HubMethodType.FROM_CLIENT__FOR_HUB__Order_LOGISTIK_State, DTO);

            return response;
        }
        catch (Exception ex)
        {
            return new ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_STATE_JSON>
            {
                Result = ResultEnum__OK_Error.ERROR,
                Message = ex.Message
            };
        }
    }





    public async Task CheckAndSendPendingInquiriesAsync()
    {
        // An inquiry counts as pending until its status is HOTOVO, so an inquiry in any other
        // status, pohodaready included, is sent again on every pass.
        await CheckAndSendPendingItemsAsync<OBJEDNAVKAPOPTAVKA_SEND_State>(
            STOREDATA_DATATYPE.Inquiries,
            inquiry => inquiry.OBJEDNAVKAPOPTAVKA_stav != OrderStatus.HOTOVO,
            inquiry => SEND_FROM_CLIENT__FOR_HUB_Inquiry(inquiry),
            (inquiry, result) =>
            {
                inquiry.OBJEDNAVKAPOPTAVKA_pohodacislo = result.DocumentNumber;
                inquiry.OBJEDNAVKAPOPTAVKA_stav = result.Status;
                if (result.Status == OrderStatus.HOTOVO) _globalData.PoptavkaVirtualExists = false; // done: the save below drops it from the queue, the next refresh lists it
            },
        (globalData, hasPending) => globalData.InquiriesToSEND = hasPending
        );
    }

    public async Task CheckAndSendPendingOrdersAsync()
    {
        // An order counts as pending until its status is pohodaready, a different rule from
        // inquiries; an order already marked HOTOVO is therefore sent again.
        await CheckAndSendPendingItemsAsync<OBJEDNAVKAPOPTAVKA_SEND_State>(
            STOREDATA_DATATYPE.Orders,
            order => order.OBJEDNAVKAPOPTAVKA_stav != OrderStatus.pohodaready,
            order => SEND_FROM_CLIENT__FOR_HUB_Order(order),
            (order, result) =>
            {
                order.OBJEDNAVKAPOPTAVKA_pohodacislo = result.DocumentNumber;
                order.OBJEDNAVKAPOPTAVKA_stav = result.Status;
                if (result.Status == OrderStatus.HOTOVO) _globalData.ObjednavkaVirtualExists = false; // done: the save below drops it from the queue, the next refresh lists it
            },
            (globalData, hasPending) => globalData.OrdersToSEND = hasPending
        );
    }

    // Hlavní metoda pro kontrolu a odeslání objednávky / poptávky
    public async Task CheckAndSendPendingItemsAsync<T>(
        STOREDATA_DATATYPE datatype,
        Func<T, bool> isPendingCondition, // Podmínka pro detekci neodeslaných položek
        Func<T, Task<ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_GUID_JSON>>> sendFunction, // Metoda pro odeslání
        Action<T, RESULT_UNIVERSAL_GUID_JSON> updateItemStatus, // Metoda pro aktualizaci stavu
        Action<GlobalData, bool> updateGlobalFlag) // Aktualizace globálních flagů
    {
        // Loads the stored list, sends each pending item in order, and writes the whole list back
        // after every successful send, so a later failure does not lose earlier progress. A
        // missing file gives an empty list, and the flag ends false. Example: three pending items
        // where the second fails, giving two saves and a flag of true.
        var existingItems = await _storeDataService.LoadAsync<T>(datatype) ?? new List<T>();

        bool hasPendingItems = false;


        foreach (var item in existingItems)
        {
            if (isPendingCondition(item)) // Kontrola, jestli položka čeká na odeslání
            {
                try
                {
                    var response = await sendFunction(item);

                    // A null response counts as a failure, just like an ERROR result, and the item
                    // stays pending.
                    if (response is not null && response.Result is ResultEnum__OK_Error.OK)  // pokud vše proběhlo v pořádku
                    {
                        updateItemStatus(item, response.OkObject!); // update objektu v pamięti
                        // Saves the whole list, including items not yet sent, right after updating
                        // this one item.
                        await _storeDataService.SaveAsync(datatype, existingItems);  // uložím na disk - solidně
                    }
                    else
                    {
                        // Any item that stays unsent keeps the global flag true, so the timer
                        // tries again on a later tick.
                        hasPendingItems = true;
                    }

                }
                catch (Exception ex)
                {
                    SentrySdk.CaptureException(ex);
                    await Log.L.MAsync($"Error during Send: " + ex.Message);
                    // necháme to jít bez jakékoliv chyby
                    // smysl je v tom, že jde stejně pouze o pokus o odeslání, pokud nejde tak zkusí při dalším pokusu
                    hasPendingItems = true;
                }
            }
        }

        // Items that were not pending at all do not affect the flag, so a list with only finished
        // items sets it false.
        updateGlobalFlag(_globalData, hasPendingItems);
    }



    // Hlavní metoda pro kontrola a načtení objednávek i poptávek
    public async Task CheckForPendingInquiriesAsync()
    {
        // Startup check only: it sends nothing and just sets InquiriesToSEND, counting an item as
        // pending when it is neither pohodaready nor HOTOVO.
        await CheckForPendingItemsOnStartupAsync<OBJEDNAVKAPOPTAVKA_SEND_State>(
            STOREDATA_DATATYPE.Inquiries,
            item => item.OBJEDNAVKAPOPTAVKA_stav != OrderStatus.pohodaready && item.OBJEDNAVKAPOPTAVKA_stav != OrderStatus.HOTOVO,
            (globalData, hasPending) => globalData.InquiriesToSEND = hasPending
        );
    }

    public async Task CheckForPendingOrdersAsync()
    {
        // Uses the same condition as the inquiry check, which is stricter than the one the order
        // sender uses.
        await CheckForPendingItemsOnStartupAsync<OBJEDNAVKAPOPTAVKA_SEND_State>(
            STOREDATA_DATATYPE.Orders,
            item => item.OBJEDNAVKAPOPTAVKA_stav != OrderStatus.pohodaready && item.OBJEDNAVKAPOPTAVKA_stav != OrderStatus.HOTOVO,
            (globalData, hasPending) => globalData.OrdersToSEND = hasPending
        );
    }

    public async Task CheckForPendingItemsOnStartupAsync<T>(
        STOREDATA_DATATYPE sFilePath,
        Func<T, bool> checkSendCondition, // Sigantura je vstup A, výstup B
        Action<GlobalData, bool> updateGlobalState) // Je vstup A, nevrací nic
    {
        // Načtění ze souboru
        var existingItems = await _storeDataService.LoadAsync<T>(sFilePath) ?? new List<T>();

        foreach (var item in existingItems)
        {
            if (checkSendCondition(item))  // vyhodnocuji podmínku
            {
                updateGlobalState(_globalData, true);
                return;
            }
        }

        // Also reached for an empty or missing file, which clears the flag.
        updateGlobalState(_globalData, false);
    }

    /// <summary>
    /// True only in the Connected state; Connecting and Reconnecting count as not connected.
    /// </summary>
    public bool IsConnected => _hubConnection.State == HubConnectionState.Connected;


    ///<summary>
    /// Uvozuje resend pokus se zprávou 
    /// 
    ///</summary>
    private void InitializeConnectionManagement()
    {
        // Kontrola připojení jednou za 10 sec
        _connectionCheckTimer = new Timer(async _ =>
        {
            try
            {
                // Either the app's own flag or the real connection state can trigger a check, so a
                // failed registration that cleared IsConnectedToHub while the socket stays up also
                // leads to a new attempt.
                if ( !_globalData.IsConnectedToHub || _hubConnection.State == HubConnectionState.Disconnected)
                {
                    // Skips the check while AttemptReconnectAsync or the Closed handler is already
                    // working on the connection.
                    if (!_reconnecting)
                    {
                        Console.WriteLine("Connection is disconnected. Attempting to reconnect...");
                        await CheckConnectionAsync();
                    }
                }

                if (_globalData.InquiriesToSEND || _globalData.OrdersToSEND)  // publicní user nemůže takže bezpečná podmínka ve continu bezi NAV se nepřihlášeným uživatelaem
                {
                    // Check only if `IsConnected` is true
                    if (_hubConnection.State == HubConnectionState.Connected)
                        await AttemptReSendAsync();
                }

                // ✅ Initialize NAV App ready 


                if (!_globalData.FULL_APP_READY_Keys_data)
                    await _globalData.InitializeAsync_GlobalData(false, "company-info/");

            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failing tick does not stop the timer.
                await Log.L.MAsync($"Error in connection check: {ex.Message}");
            }
        }, null, TimeSpan.Zero, TimeSpan.FromSeconds(10));

        // Handlery pro _hubConnection.Reconnected, Reconnecting a Closed

        _hubConnection.Closed += async (error) =>
        {
            // Clearing the flag makes the next timer tick, at most ten seconds later, run
            // CheckConnectionAsync.
            _globalData.IsConnectedToHub = false;

            await Log.L.MAsync("SignalR Closed ConnectionID " + _hubConnection.ConnectionId + " Attempting to reconnect...");

            if (!_reconnecting)
            {
                _reconnecting = true;
                await AttemptReconnectAsync();
                _reconnecting = false;
            }
        };

        // Fires after the library's automatic reconnect succeeds; the hub sees a new connection
        // id, so the client registers again.
        _hubConnection.Reconnected += async (connectionId) =>
        {
            try
            {
                await Log.L.MAsync("SignalR reconnected. New ConnectionID: " + connectionId);
                await RegisterAppModeAsync(); // tohle registruje objekt co jsme mu poskytl
            }
            catch (Exception ex)
            {
                await Log.L.MAsync($"Error during reconnection setup: {ex.Message}");
            }
            finally
            {
                // Cleared even when registration fails, so the timer is not blocked from later
                // checks.
                _reconnecting = false;
            }
        };

        _hubConnection.Reconnecting += async (error) =>
        {
            // Marks the app offline for the duration of the automatic retry; the Reconnected
            // handler restores it through RegisterAppModeAsync.
            _globalData.IsConnectedToHub = false;

            await Log.L.MAsync("SignalR reconnecting... ConnectionID " + _hubConnection.ConnectionId);
            Console.WriteLine("SignalR reconnecting...");
        };
    }

    /// <summary>
    /// Runs from the timer: reconnects when needed, registers the client again and records the
    /// current connection id in GlobalData.
    /// </summary>
    private async Task CheckConnectionAsync()
    {
        // The app flag alone is enough to call AttemptReconnectAsync; while the connection is not
        // Disconnected its loop does not run and it only re-registers.
        if ((_hubConnection.State == HubConnectionState.Disconnected && !_reconnecting )
            || !_globalData.IsConnectedToHub)    // testuji na zaklade projektu chatovací, jinak se pořad zkouší reconecnout
        {

            await AttemptReconnectAsync();
        }    

        // Runs even right after AttemptReconnectAsync, which registers as well, so one check can
        // register twice.
        await RegisterAppModeAsync();


        // Taken after the attempts above; while the connection is not active the value may be
        // null.
        _globalData.MY_ConnectionID = _hubConnection.ConnectionId;
    }

    /// <summary>
    /// Resends queued inquiries and orders whose pending flags are set, allowing only one pass at a
    /// time.
    /// </summary>
    private async Task AttemptReSendAsync()
    {
        // Zkontroluj, zda už proces neběží
        if (_reSending) return;

        // Set before waiting on the lock, so a caller arriving during the wait returns at once
        // instead of queueing.
        _reSending = true; // Nastav flag na `true`, aby blokoval další volání

        await _reSendLock.WaitAsync();  // blokuje async volání
        try
        {
            if (_globalData.InquiriesToSEND)
            {
                await CheckAndSendPendingInquiriesAsync();
            }

            // Orders follow inquiries in the same pass; an inquiry failure does not prevent the
            // order send.
            if (_globalData.OrdersToSEND)
            {
                await CheckAndSendPendingOrdersAsync();
            }
        }
        finally
        {
            // Both are reset in the finally block, so an exception from a send pass cannot leave
            // resending blocked for good.
            _reSending = false; // Resetuj flag po dokončení
            _reSendLock.Release();
        }
    }

    /// <summary>
    /// Calls StartAsync while the connection is Disconnected, retrying every five seconds with no
    /// attempt limit, then registers the client.
    /// </summary>
    private async Task AttemptReconnectAsync()
    {
        if (_reconnecting)
        {
            return;
        }

        // Set before the semaphore wait, so callers that check the flag return instead of waiting
        // on the lock.
        _reconnecting = true;

        await _reconnectLock.WaitAsync();
        try
        {
            // The loop runs only in the Disconnected state; in Connecting or Reconnecting it is
            // skipped and control goes straight to registration.
            while (_hubConnection.State == HubConnectionState.Disconnected)
            {
                try
                {
                    Console.WriteLine("Attempting to reconnect to SignalR...");
                    await _hubConnection.StartAsync();
                    Console.WriteLine("Successfully reconnected to SignalR.");
                    break;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Reconnect failed: {ex.Message}. Retrying in 5 seconds...");
                    _globalData.IsConnectedToHub = false;
                    // While it waits here, _reconnecting stays true, so the timer does not start a
                    // competing attempt.
                    await Task.Delay(5000); // Retry after 5 seconds
                }

            }

            // Registration runs even if the loop was skipped, and its own error handling covers an
            // unusable connection.
            await RegisterAppModeAsync();
        }
        finally
        {
            // Cleared in the finally block so an exception cannot leave later reconnects blocked.
            _reconnecting = false;
            _reconnectLock.Release();
        }
    }

    /// <summary>
    /// Starts the connection and registers once; on failure it only clears the flag, and the timer
    /// keeps retrying.
    /// </summary>
    public async Task StartAsync()
    {
        try
        {
            await _hubConnection.StartAsync();
            Console.WriteLine("SignalR connection started successfully.");

            // ✅ Attempt handshake registration for power user reg
            await RegisterAppModeAsync();
        }
        catch (Exception ex)
        {
            // Registration errors are handled inside RegisterAppModeAsync, so this catch sees only
            // a failed StartAsync.
            _globalData.IsConnectedToHub = false;
            Console.WriteLine($"Error connecting to SignalR hub: {ex.Message}");
        }
    }

    /// <summary>
    /// The timer keeps running after the stop, so its next tick sees the flag false and starts the
    /// connection again.
    /// </summary>
    public async Task StopAsync()
    {
        await _hubConnection.StopAsync();
        _globalData.IsConnectedToHub = false; // ✅
        Console.WriteLine("SignalR connection stopped.");
    }

    /// <summary>
    /// Disposes the hub connection first, then the timer and the reconnect semaphore.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await _hubConnection.DisposeAsync();
        _connectionCheckTimer.Dispose();

        _reconnectLock.Dispose();
    }

}
