using Microsoft.AspNetCore.Components; // Inject
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop; // IJSObjectReference / IJSRuntime
using PRITENIX.DATA;                  // pokud je GlobalData v jiném namespace, přizpůsobte
using PRITENIX.HUB;                   // SignalRService, ChatState, ChatThread, ChatMessage
using Microsoft.AspNetCore.SignalR.Client;
using Syncfusion.Blazor.InteractiveChat;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;
using System.Text.Json;
using System.Threading;

namespace tech.pritenix.portal.Components.Pages;



[Route("/novumczech-chat")]
public partial class Page_T15_NovumCzechChat : ComponentBase, IAsyncDisposable
{
    [Inject] private GlobalData _globalData { get; set; } = default!;
    [Inject] private SignalRService _signalRService { get; set; } = default!;

    [Inject] private IJSRuntime JS { get; set; } = default!;

    // === ID a jméno aktuálního uživatele naplňte ze své loginu / GlobalData ===
    private string ME_ID = string.Empty;
    private string ME_NAME = string.Empty;

    // === COMPONENTS ===
    private const int SNIPPET_MAX = 64;

    private readonly CultureInfo _cs = new("cs-CZ");
    private const string CHAT_CONTENT_KEY = "novumczech-chat-state-v1"; // klíč pro standalone verzi
    private IJSObjectReference? _js;

    // JS modul a e2e tracking
    private readonly HashSet<string> _inflight = new();         // Id zpráv, které právě odesíláme
    private CancellationTokenSource _cts = new();               // pro graceful shutdown (Dispose)

    private SfChatUI? _chatRef; // reference na komponentu SfChatUI
    private string ChatSearch = "";
    private bool DrawerOpen = false;

    private bool ShowDev;  // pro dev panel (skrýt týmem)

    private List<Syncfusion.Blazor.InteractiveChat.ChatMessage> UiMessages = new();
    // cache uživatelů pro UI, ať SfChatUI nemá null Author.User apod.
    private readonly Dictionary<string, Syncfusion.Blazor.InteractiveChat.UserModel> _userCache = new();

    private ElementReference DrawerRef;
    private ElementReference SearchRef;

    /// <summary>
    /// This is recomputed on each access, so it follows CurrentChatId changes and list re-sorts. It
    /// is null when the id matches no thread.
    /// </summary>
    private ChatThread? ActiveChat => _globalData.CHAT_State.Chats
        .FirstOrDefault(c => c.ThreadId == _globalData.CHAT_State.CurrentChatId);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;

        // JS interop is not available before the first render, so the storage module is imported
        // here and not in OnInitialized.
        _js = await JS.InvokeAsync<IJSObjectReference>("import", "/scripts/welrovelChat.js");

        // 1) Pokud už MainLayout načetl/synchronizoval chaty, NEpřepisujeme je prázdným seedem.
        var chats = _globalData.CHAT_State?.Chats;
        // Chats already present in GlobalData are kept, and the cached unsent own messages are
        // added to them. Only when they hold nothing beyond the seed thread is the state seeded.
        var raw = await _js.InvokeAsync<string>("getItem", CHAT_CONTENT_KEY);
        if (chats != null && chats.Count > 0 &&
            chats.Any(c => c.ThreadId != "00000000000000000000000000000000" || c.Messages.Count > 0))
        {
            try { if (!string.IsNullOrWhiteSpace(raw)) MergeLocalPendingFromPersisted(JsonSerializer.Deserialize<CHAT_State>(raw)); }
            catch { /* ignore corrupted cache */ }
            RebindUiMessages();
            // NEpřepisovat předešlý obsah
        }
        else
        {
            // 2) Edge-case: lokální (standalone) režim bez serveru -> zatáhneme JS cache do GlobalData
            // The state is seeded before merging, so a missing or corrupt cache still leaves one
            // thread and a valid CurrentChatId.
            _globalData.CHAT_State = SeedData(); // vždy alespoň prázdný seed

            if (!string.IsNullOrWhiteSpace(raw))
            {
                try
                {
                    var loaded = JsonSerializer.Deserialize<CHAT_State>(raw);
                    if (loaded != null)
                    {
                        MergeLocalPendingFromPersisted(loaded);
                    }
                }
                catch { /* ignore corrupted cache */ }
            }

            Normalize();
            await SaveStateAsync();
            RebindUiMessages();
        }


        // Jen pro jistotu doresendi po F5/obnově stránky:
        foreach (var chat in _globalData.CHAT_State.Chats)
        {
            // Every own message not yet Sent, whether restored from cache or already in
            // GlobalData, is queued again. The in-flight guard prevents double loops.
            foreach (APP_ChatMessage m in chat.Messages
                     .Where(m => m.SenderId == ME_ID && m.Delivery != ChatDeliveryState.Sent))
            {
                QueueSendToHub(m); // fire & forget
            }
        }

        await InvokeAsync(StateHasChanged);
    }

    // Přidá do aktuálního stavu vlastní zprávy, které jsou lokálně „nepotvrzené“.
    private void MergeLocalPendingFromPersisted(CHAT_State persisted)
    {
        // Only the user's own unconfirmed messages are taken from the cache, and only those whose
        // Id no thread holds yet.
        if (persisted?.Chats == null) return;

        foreach (var src in persisted.Chats)
        {
            if (src.Messages == null || src.Messages.Count == 0) continue;

            var localOnly = src.Messages
                .Where(m => m.SenderId == ME_ID && m.Delivery != ChatDeliveryState.Sent)
                .Where(m => !_globalData.CHAT_State.Chats.Any(c => c.Messages.Any(x => x.Id == m.Id)))
                .ToList();

            if (localOnly.Count == 0) continue;

            // najdi nebo vytvoř thread
            var dst = _globalData.CHAT_State.Chats.FirstOrDefault(c => c.ThreadId == src.ThreadId);
            if (dst == null)
            {
                dst = new ChatThread
                {
                    ThreadId = src.ThreadId,
                    ThreadName = src.ThreadName ?? "Konverzace",
                    Participants = src.Participants ?? new(),
                    Messages = new()
                };
                _globalData.CHAT_State.Chats.Add(dst);
            }

            dst.Messages.AddRange(localOnly);
        }

        // udrž pořadí ve FE (stejně jako v CHAT_State.Chats)
        _globalData.CHAT_State.Chats = _globalData.CHAT_State.Chats
            .OrderByDescending(c => c.Messages.LastOrDefault()?.CreatedAt ?? DateTime.MinValue)
            .ToList();
    }
 
    // --- Pomocné metody pro sjednocení dat z hubu --------------------------------
    private static bool AreSameMessage(APP_ChatMessage a, APP_ChatMessage b)
    {
        // 1) pokud máme PLNÉ ID a shodují se → hotovo
        if (!string.IsNullOrWhiteSpace(a.Id) && !string.IsNullOrWhiteSpace(b.Id) &&
            string.Equals(a.Id, b.Id, StringComparison.Ordinal))
            return true;

        // 2) from/text + čas ±5 s (POHODA může přidat ms/time rounding)
        if (!string.Equals(a.SenderId, b.SenderId, StringComparison.Ordinal))
            return false;

        var ta = (a.Text ?? string.Empty).Trim();
        var tb = (b.Text ?? string.Empty).Trim();
        if (!string.Equals(ta, tb, StringComparison.Ordinal))
            return false;

        return Math.Abs((a.CreatedAt - b.CreatedAt).TotalSeconds) <= 5;
    }

    // Sjednotí/deduplikuje už načtený stav (např. z LocalStorage nebo dřívějšího hubu)
    private void CleanupLoadedChatState()
    {
        var st = _globalData?.CHAT_State;
        if (st?.Chats == null) return;

        foreach (var c in st.Chats)
        {
            c.Messages ??= new List<APP_ChatMessage>();

            // dedupe uvnitř jednoho vlákna
            var clean = new List<APP_ChatMessage>();
            foreach (var m in c.Messages.OrderBy(m => m.CreatedAt))
            {
                var existing = clean.FirstOrDefault(x => AreSameMessage(x, m));
                if (existing == null)
                {
                    clean.Add(m);
                }
                else
                {
                    // preferuj potvrzenou (Sent) před nepotvrzenou
                    if (existing.Delivery != ChatDeliveryState.Sent && m.Delivery == ChatDeliveryState.Sent)
                    {
                        clean.Remove(existing);
                        clean.Add(m);
                    }
                }
            }
            c.Messages = clean.OrderBy(m => m.CreatedAt).ToList();
        }

        // deduplikuj vlákna podle ThreadId (nechat poslední verzi)
        st.Chats = st.Chats
            .GroupBy(c => c.ThreadId)
            .Select(g => g.OrderByDescending(c => c.Messages.LastOrDefault()?.CreatedAt ?? DateTime.MinValue).First())
            .ToList();
    }

    protected override void OnInitialized()
    {
        // Unique ME_ID and ME_NAME from GlobalData
        ME_ID = _globalData?.ACTIVE_PowerUserItem?.POHODA_PowerUserID ?? _globalData?.ACTIVE_UserItem?.USER_KEY ?? Guid.NewGuid().ToString();
        ME_NAME = _globalData?.ACTIVE_PowerUserItem?.Name ?? _globalData?.ACTIVE_CompanyItem?.Jmeno ?? ME_ID;

        _signalRService.IncomingChatMessage += OnIncomingFromHubAsync;
        _signalRService.IncomingChatThreads += OnIncomingThreadsFromHubAsync;

        // pokud už máme snapshot od OnLoginOKAsync, rovnou ho aplikuj
        var snap = _signalRService.LastThreadsSnapshot;
        // A thread list that arrived before this page subscribed is applied from the service's
        // last snapshot. The returned task is not awaited.
        if (snap != null && snap.Count > 0)
            _ = OnIncomingThreadsFromHubAsync(snap);
    }

    public async ValueTask DisposeAsync()
    {
        // Cancelling first lets retry loops stop before the JS module they save through is
        // disposed.
        try { _cts.Cancel(); } catch { }
        _cts.Dispose();
        // Unsubscribing keeps the singleton service from calling into a disposed component.
        _signalRService.IncomingChatMessage -= OnIncomingFromHubAsync;
        _signalRService.IncomingChatThreads -= OnIncomingThreadsFromHubAsync;
        // After a reload the circuit is already gone, and the module can't be released any more.
        try { if (_js is not null) await _js.DisposeAsync(); } catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// Hub events arrive off the renderer's context. InvokeAsync runs the update and
    /// StateHasChanged on the component's dispatcher.
    /// </summary>
    private Task OnIncomingFromHubAsync(ChatMessage_DTO dto)
        => InvokeAsync(async () =>
        {
            await AddIncomingMessageFromHubAsync(dto);
            StateHasChanged();
        });

    private async Task AddIncomingMessageFromHubAsync(ChatMessage_DTO dto)
    {
        if (dto == null) return;
        if (dto.IsDeleted) {
            return;
        }

        // The thread is chosen from the message itself, then the open thread, then "inbox". An
        // unknown id creates a new thread at the top of the list.
        var chatId = dto.ThreadId ?? _globalData.CHAT_State.CurrentChatId ?? "inbox";

        var chat = _globalData.CHAT_State.Chats.FirstOrDefault(c => c.ThreadId == chatId);
        if (chat == null)
        {
            chat = new ChatThread
            {
                ThreadId = chatId,
                // Pokud UI negenerovalo jméno a hub ho nepotvrdil,
                // použij výchozí hodnotu pro nová vlákna.
                ThreadName = dto.SenderName ?? "Nová konverzace",
                Participants = new List<string> { ME_ID, dto.SenderId },
                Messages = new()
            };
            _globalData.CHAT_State.Chats.Insert(0, chat);
        }

        // Messages are stored in local time. MapToDto sends UTC, and this undoes it on the way
        // back, so the 5 s echo comparison works on the same clock.
        var dtoLocalTime = (dto.CreatedAt.Kind == DateTimeKind.Utc) ? dto.CreatedAt.ToLocalTime() : dto.CreatedAt;

        APP_ChatMessage? match = null;

        // --- self-echo (cur. user): shoda podle Id, nebo podle Textu + blízkého času
        if (match == null && !string.IsNullOrEmpty(dto.SenderId) && dto.SenderId == ME_ID)
        {
            // Hledej jen mezi moimi poslední zprávy
                match = chat.Messages
                            .Where(m => m.SenderId == ME_ID && m.ThreadId == chat.ThreadId)
                            .OrderByDescending(m => m.CreatedAt)
                            .FirstOrDefault(m => (!string.IsNullOrWhiteSpace(dto.Id) && m.Id == dto.Id)
                             || (string.Equals(m.Text, dto.Text ?? string.Empty, StringComparison.Ordinal) && Math.Abs((m.CreatedAt - dtoLocalTime).TotalSeconds) <= 5));
        }
        if (match != null)
        {
            // Aktualizuj lokální stav
            // doplň zpráv Id (pokud znám jen FEId)
            if (!string.IsNullOrWhiteSpace(dto.Id)) match.Id = dto.Id;

            match.SenderName = dto.SenderName ?? match.SenderName;
            match.DocumentId = dto.DocumentId;
            match.CreatedAt = dtoLocalTime;
            // Setting Sent here also ends any retry loop still running for this message object.
            match.Delivery = ChatDeliveryState.Sent;
            match.LastAttemptAt = DateTime.Now;
            if (match.SendAttempts <= 0) match.SendAttempts = 1;

            // udrž pořadí: posuň vlákno nahoru, pokud je aktivní
            _globalData.CHAT_State.Chats = _globalData.CHAT_State.Chats
                .OrderByDescending(c => c.Messages.LastOrDefault()?.CreatedAt ?? DateTime.MinValue)
                .ToList();

            if (_globalData.CHAT_State.CurrentChatId == chat.ThreadId)
            {
                // Messages arriving in the open thread are marked read right away, so they never
                // raise the unread badge.
                MarkAllRead(chat.ThreadId);
                RebindUiMessages();
            }

            await SaveStateAsync();
            return;
        }

        // Dalsi, standardni zprava, ktera nema match
        

        // 🔎 Check duplicity podle stabilního ID serveru
        if (!string.IsNullOrWhiteSpace(dto.Id) &&
            chat.Messages.Any(m => m.Id == dto.Id))
        {
            // Zpráva už je ve vlákně → nepřidávat dvakrát
            return;
        }

        // Jinak přidej jako nová externí zpráva
        var chatMessage = new APP_ChatMessage
        {
            Id = string.IsNullOrWhiteSpace(dto.Id) ? $"m_{Guid.NewGuid():N}" : dto.Id,
            ThreadId = chat.ThreadId,
            ThreadNAme = chat.ThreadName,
            DocumentId = dto.DocumentId,
            SenderId = dto.SenderId,
            SenderName = dto.SenderName ?? ("id:-" + dto.SenderId + "-"),
            Text = dto.Text ?? string.Empty,
            CreatedAt = dtoLocalTime,
            ReadBy = new HashSet<string>(),
            Delivery = ChatDeliveryState.Sent,
            SendAttempts = 1,
            LastAttemptAt = DateTime.Now
        };

        chat.Messages.Add(chatMessage);
        _globalData.CHAT_State.Chats = _globalData.CHAT_State.Chats
            .OrderByDescending(c => c.Messages.LastOrDefault()?.CreatedAt ?? DateTime.MinValue)
            .ToList();

        if (_globalData.CHAT_State.CurrentChatId == chat.ThreadId)
        {
            MarkAllRead(chat.ThreadId);
            RebindUiMessages();
        }

        await SaveStateAsync();
    }

    private Task OnIncomingThreadsFromHubAsync(List<ChatThread_DTO> threads)
        => InvokeAsync(async () =>
        {
            // The snapshot is merged into GlobalData. Normalize then repairs CurrentChatId in case
            // the open thread is no longer listed.
            _globalData.ApplyChatsSnapshot(threads); // ⬅️ místo mazání
            Normalize();
            RebindUiMessages();
            await SaveStateAsync();
            StateHasChanged();
        });



    void OnItemKeyDown(KeyboardEventArgs e, string chatId)
    {
        if (e.Key == "Enter" || e.Key == " ") SelectChat(chatId);
    }
    /// <summary>
    /// A message counts as unread until ME_ID is in its ReadBy. Own messages are created with ME_ID
    /// already in ReadBy, so they never count.
    /// </summary>
    int UnreadCount(ChatThread chat)
        => chat.Messages.Count(m => !(m.ReadBy?.Contains(ME_ID) ?? false));
    void MarkAllRead(string chatId)
    {
        var chat = _globalData.CHAT_State.Chats.FirstOrDefault(c => c.ThreadId == chatId);
        if (chat == null) return;
        foreach (var m in chat.Messages)
        {
            m.ReadBy ??= new();
            if (!m.ReadBy.Contains(ME_ID)) m.ReadBy.Add(ME_ID);
        }
    }
    /// <summary>
    /// Handler při odeslání zprávy z UI
    /// </summary>
    private async Task OnMessageSend(ChatMessageSendEventArgs args)
    {
        // Nothing is sent when no thread is open. Whitespace-only input is dropped, and other text
        // is trimmed before storing.
        if (ActiveChat == null) return;

        var rawText = args?.Message?.Text ?? string.Empty;
        if (string.IsNullOrWhiteSpace(rawText)) return;
        var msgTxt = rawText.Trim();

        // 1) Lokální přidání zprávy + zařazení do fronty
        var localMsg = AddMessage(ActiveChat.ThreadId, ActiveChat.ThreadName, string.Empty, string.Empty, ME_ID,ME_NAME, msgTxt);
        // The pending message is saved before sending, so it survives a close during the first
        // attempt.
        _ = SaveStateAsync();

        // 2) Poslat na kanál
        if (localMsg != null)
        {
            QueueSendToHub(localMsg);
        }
    }

    APP_ChatMessage? AddMessage(string threadID, string threadName, string companyId, string documentId, string senderId, string senderName, string text)
    {
        // 🔹 Najdi existující thread podle stabilního ID serveru
        var chat = _globalData.CHAT_State.Chats.FirstOrDefault(c => c.ThreadId == threadID);

        // 🔸 Pokud neexistuje, zprávu nepřidáváme
        if (chat == null)
        {
            return null;
        }
        
        var message = new APP_ChatMessage
        {
            Id = $"m_{Guid.NewGuid():N}", // FE echoid (závazný klíč)
            ThreadId = threadID,
            ThreadNAme = threadName,
            CompanyId = companyId,
            DocumentId = documentId,
            SenderId = senderId,
            SenderName = senderName,
            Text = text,
            CreatedAt = DateTime.Now,
            ReadBy = senderId == ME_ID ? new HashSet<string> { ME_ID } : new HashSet<string>(),
            Delivery = ChatDeliveryState.Pending,
            SendAttempts = 0,
            
        };
        chat.Messages.Add(message);

        // Pro UI pozici vlákna v seznamu
        _globalData.CHAT_State.Chats = _globalData.CHAT_State.Chats
            .OrderByDescending(c => c.Messages.LastOrDefault()?.CreatedAt ?? DateTime.MinValue)
            .ToList();

        // Promítni do UI, ale necháme status na SendToHubWithRetryAsync
        if (_globalData.CHAT_State.CurrentChatId == threadID)
        {
            RebindUiMessages();
        }

        return message;
    }

    /// <summary>
    /// Převod APP_ChatMessage -> PRITENIX.HUB.ChatMessage_DTO pro odeslání na server.
    /// Pokud v APP_ChatMessage přidáte další pole, zkopírujte je tady.
    /// </summary>
    private ChatMessage_DTO MapToDto(APP_ChatMessage m)
    {
        return new ChatMessage_DTO
        {
            Id = m.Id,
            ThreadId = m.ThreadId,
            ThreadName = m.ThreadNAme,
            CompanyId = m.CompanyId,
            DocumentId = m.DocumentId,
            SenderId = m.SenderId,
            SenderName = m.SenderName,
            Text = m.Text,
            CreatedAt = m.CreatedAt.ToUniversalTime(),   // 👈 převod na UTC pro přenos
            ReadBy = new HashSet<string>(m.ReadBy),
            Delivery = m.Delivery,
            Attachments = null
        };
    }

    void SimulateIncoming(string chatId)
    {
    }
    void SimulateIncomingOther()
    {
        var others = _globalData.CHAT_State.Chats
           .Select(c => c.ThreadId)
           .Where(id => id != _globalData.CHAT_State.CurrentChatId)
           .ToList();

        if (!others.Any()) return;

        var rnd = Random.Shared;
        SimulateIncoming(others[rnd.Next(others.Count)]);
    }
    async Task SeedDemoAsync()
    {
        _globalData.CHAT_State = SeedData();
        Normalize();
        await SaveStateAsync();
        RebindUiMessages();
    }

    async Task ResetStateAsync()
    {
        // The key is removed, but SaveStateAsync below writes the fresh seed state back under it
        // right away.
        if (_js is not null) await _js.InvokeVoidAsync("removeItem", CHAT_CONTENT_KEY);
        _globalData.CHAT_State = SeedData();
        Normalize();
        await SaveStateAsync();
        RebindUiMessages();
    }

   

    /// <summary>
    /// Uloží stav chatu pouze do LocalStorage, v režimu bez SignalR (nahoru do chatHUB centrálně!).
    /// i kdyby se to mohlo používat jen pro prezentace.
    /// </summary>
    async Task SaveStateAsync()
    {
        if (_js is null || _globalData.CHAT_State is null) return;

        // Only the user's own messages that are not yet Sent are persisted, so a reload can resend
        // them. Confirmed history is not kept in this cache.
        var json = JsonSerializer.Serialize(new CHAT_State
        {
            CurrentChatId = _globalData.CHAT_State.CurrentChatId,
            // ukládáme jen vlastní dosud nepotvrzené zprávy,
            // aby se po obnovení daly znovu odeslat
            Chats = _globalData.CHAT_State.Chats.Select(c => new ChatThread
            {
                ThreadId = c.ThreadId,
                ThreadName = c.ThreadName,
                Participants = c.Participants,
                Messages = c.Messages
                    .Where(m => m.SenderId == ME_ID && m.Delivery != ChatDeliveryState.Sent)
                    .ToList()
            }).Where(c => c.Messages.Count > 0 || c.ThreadId == "00000000000000000000000000000000")
              .ToList()
        });

        await _js.InvokeVoidAsync("setItem", CHAT_CONTENT_KEY, json);
        // This method is also called fire-and-forget from handlers and the retry loop, so the
        // re-render is marshalled through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Výchozí stav s jedním prázdným vláknem
    /// </summary>
    /// <returns></returns>
    CHAT_State SeedData()
    {
        var chats = new List<ChatThread>
        {
            new ChatThread { ThreadId = "00000000000000000000000000000000", ThreadName = " - volný - ", Participants = new(), Messages = new() }
        };

        return new CHAT_State
        {
            Chats = chats
                .OrderByDescending(c => c.Messages.LastOrDefault()?.CreatedAt ?? DateTime.MinValue)
                .ToList(),
            CurrentChatId = chats.FirstOrDefault()?.ThreadId
        };
    }
    void Normalize()
    {
        // CurrentChatId is repointed to the first thread when it names no existing thread. It
        // becomes null when there are no threads.
        if (!_globalData.CHAT_State.Chats.Any(c => c.ThreadId == _globalData.CHAT_State.CurrentChatId))
            _globalData.CHAT_State.CurrentChatId = _globalData.CHAT_State.Chats.FirstOrDefault()?.ThreadId;
    }
    // ===== Helpers =====
    string Initials(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return "??";
        var parts = name.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Examples: "Jan Novák" gives "JN", "Chat" gives "CH", "A" gives "A", and blank gives
        // "??".
        return parts.Length == 1 ? parts[0][..Math.Min(2, parts[0].Length)].ToUpperInvariant()
                                 : $"{parts[0][0]}{parts[1][0]}".ToUpperInvariant();
    }
    /// <summary>
    /// With n = 64, a 100-char text becomes its first 63 chars plus "…", 64 in total. Null and
    /// empty are returned unchanged.
    /// </summary>
    string Truncate(string? s, int n) => string.IsNullOrEmpty(s) ? s! : (s.Length <= n ? s : s[..(n - 1)] + "…");
    // ===== Helpers =====
    string FormatDateTime(DateTime dt) => dt.ToString("dd.MM.yyyy HH:mm", _cs);


    private string LinkifyHtml(string? text)
    {
        var safe = HtmlEncoder.Default.Encode(text ?? "");
        // detekce http(s) odkazů
        return _urlRx.Replace(safe, m =>
            $"<a href=\"{m.Value}\" target=\"_blank\" rel=\"noopener\">{m.Value}</a>");
    }

    private string DemoSentence()
    {
        string[] demos = new[]
        {
            "Můžeme to probrat na standupu v 9:30?",
            "Posílám upravený popis úlohy – sedí to?",
            "Zítra nasazujeme, prosím o poslední kontrolu.",
            "Zákazník hlásí chybu při přihlášení, mrknete na to?",
            "Super práce, díky!",
            "PR je ready na review.",
            "Mám dotaz k API, jaký je limit?",
            "Dodal jsem screenshoty do Notionu.",
            "Schválíme to dnes?",
            "Potřebuji ještě jednu iteraci na UI."
        };
        return demos[Random.Shared.Next(demos.Length)];
    }
    Syncfusion.Blazor.InteractiveChat.UserModel GetUser(string id, string name)
    {
        // This shares the cache with GetUserForMessage. The current user's model is created once
        // and its name is not updated here.
        if (!_userCache.TryGetValue(id, out var u))
        {
            u = new Syncfusion.Blazor.InteractiveChat.UserModel { ID = id, User = name };
            _userCache[id] = u;
        }
        return u;
    }

    // ===== Status bubliny (ikona + text + tooltip) =====
    Syncfusion.Blazor.InteractiveChat.MessageStatusModel ToStatus(APP_ChatMessage m)
    {
        // inline-flex kvůli vertikálnímu zarovnání a rozestupu
        string icon = m.Delivery switch
        {
            ChatDeliveryState.Pending => "msgstatus msgstatus--pending", // ?
            ChatDeliveryState.Sending => "msgstatus msgstatus--sending", // hodiny
            ChatDeliveryState.Sent => "msgstatus msgstatus--sent",    // fajfka
            ChatDeliveryState.Failed => "msgstatus msgstatus--failed",  // varování
            _ => "msgstatus"
        };

        string text = m.Delivery switch
        {
            ChatDeliveryState.Pending => "Čeká na odeslání",
            ChatDeliveryState.Sending => "Odesílám…",
            ChatDeliveryState.Sent => "Odesláno",
            ChatDeliveryState.Failed => "Nepodařilo se odeslat – zkusím znovu",
            _ => ""
        };

        string? tooltip = m.Delivery switch
        {
            ChatDeliveryState.Sending => $"Pokus #{Math.Max(1, m.SendAttempts)}",
            ChatDeliveryState.Failed => $"Poslední pokus: {FormatDateTime(m.LastAttemptAt ?? m.CreatedAt)}",
            ChatDeliveryState.Sent => $"Potvrzeno: {FormatDateTime(m.LastAttemptAt ?? m.CreatedAt)}",
            _ => null
        };

        return new Syncfusion.Blazor.InteractiveChat.MessageStatusModel
        {
            IconCss = icon,
            Text = text,
            Tooltip = tooltip
        };
    }

    /// <summary>
    /// Promítne do Syncfusion chatu
    /// </summary>
    void RebindUiMessages()
    {
        UiMessages = (ActiveChat?.Messages ?? new List<APP_ChatMessage>())
            .Select(m => new Syncfusion.Blazor.InteractiveChat.ChatMessage
            {
                ID = m.Id,
                Text = m.Text,
                Author = GetUserForMessage(m),
                Timestamp = m.CreatedAt,
                Status = ToStatus(m) 
            })
            .ToList();
    }
    Syncfusion.Blazor.InteractiveChat.UserModel GetUserForMessage(APP_ChatMessage m)
    {
        // Vždy preferuj jméno ze zprávy (od serveru/hubu),
        // ale nech si cachovaný objekt, když je rozumné jméno k dispozici.
        var preferredName = string.IsNullOrWhiteSpace(m.SenderName) ? m.SenderId : m.SenderName;

        // The cache is keyed by SenderId and the cached model is renamed in place. A sender's new
        // name therefore reaches every bubble that shares the object.
        if (_userCache.TryGetValue(m.SenderId, out var cached))
        {
            // pokud se jméno z cache neshoduje s poslední známou hodnotou,
            // aktualizuj a znovu zaregistruj mapping (no-op, když se nic nezměnilo)
            if (!string.Equals(cached.User, preferredName, StringComparison.Ordinal))
            {
                cached.User = preferredName;
            }
            return cached;
        }

        var u = new Syncfusion.Blazor.InteractiveChat.UserModel
        {
            ID = m.SenderId,
            User = preferredName
        };
        _userCache[m.SenderId] = u;
        return u;
    }

    /// <summary>
    /// Otevře navigaci a zajistí focus:
    /// - pokud je vyhledávání prázdné, fokus na textbox
    /// - jinak na drawer (řízené ovládání z klávesnice)
    /// </summary>
    private async Task OpenDrawer()
    {
        DrawerOpen = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            // Yielding lets the drawer and its inputs render before focus is requested. A focus
            // failure is ignored.
            await Task.Yield();
            if (string.IsNullOrWhiteSpace(ChatSearch))
                await SearchRef.FocusAsync();
            else
                await DrawerRef.FocusAsync();
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>
    /// Přepíše status bubliny (Neodesláno → Offline fallback / Ne­potvrzeno → Odesláno / atd..)
    /// </summary>
    /// <param name="m"></param>
    /// <returns></returns>
    private async Task UpdateMessageStatusUIAsync(APP_ChatMessage m)
    {
        try
        {
            // Safer pro Desktop/Android cold start: pokud reference ještě není, rovnou rebind
            if (_chatRef is null)
            {
                RebindUiMessages();
                await InvokeAsync(StateHasChanged);
                return;
            }
        
            // Najdi odpovídající UI bublinu, abychom mohli update předat do SfChatUI
            var tgt = UiMessages.FirstOrDefault(x => x.ID == m.Id);
            if (tgt is null)
            {
                // fallback: když se nenajdu (třeba Id nesedne), tak aspoň rebindni celý panel
                RebindUiMessages();
                await InvokeAsync(StateHasChanged);
                return;
            }
        
            // Nové ChatMessage pro UI s vypočítaným statusem (ikona, text, tooltip)
            var newUi = new Syncfusion.Blazor.InteractiveChat.ChatMessage
            {
                ID = tgt.ID,
                Text = tgt.Text,
                Author = tgt.Author,
                Timestamp = tgt.Timestamp,
                Status = ToStatus(m)
            };
        
            // Syncfusion: UpdateMessageAsync(newStatus, messageId)
            await _chatRef.UpdateMessageAsync(newUi, tgt.ID);
        }
        catch
        {
            // Kdykoliv se update nepovede (třeba rychle po startu na Androidu/Desktopu),
            // alespoň vždy odbavíme rebind + StateHasChanged, aby bylo vidět Pending/Retry.
            RebindUiMessages();
            await InvokeAsync(StateHasChanged);
        }
    }
    /// <summary>
    /// Po lokálním přidání zprávy timhle zafrontuju s send na chat hub
    /// i opakovaně v případě že nedojde echo => nepotvrdzena
    /// </summary>
    /// <param name="msg"></param>
    private void QueueSendToHub(APP_ChatMessage msg)
    {
        // Only one retry loop may run per message Id. Without this guard, the first-render resend
        // and OnMessageSend could both start loops for the same message.
        if
            (!_inflight.Add(msg.Id))
            return;
        // Opakuj dokud není echo (Sent) nebo dokud se jen nepokouším o znovuodeslání
        _ = SendToHubWithRetryAsync(msg, _cts.Token);
    }
    /// <summary>
    /// Odeslání na chat hub, opakované s backoffem, dokud server nepotvrdí příjem
    /// </summary>
    /// <param name="msg"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    private async Task SendToHubWithRetryAsync(APP_ChatMessage msg, CancellationToken token)
    {
        try
        {
            // The loop stops when Delivery becomes Sent. That happens either here on an OK result
            // or when the echo handler marks the same object Sent. It also stops when the page is
            // disposed and the token is cancelled.
            while (!token.IsCancellationRequested && msg.Delivery != ChatDeliveryState.Sent)
            {
                msg.Delivery = ChatDeliveryState.Sending;
                // Attempts are counted before the call, so the first wait already uses attempts 1.
                // The Sending tooltip shows this number too.
                msg.SendAttempts++;
                msg.LastAttemptAt = DateTime.Now;
                await UpdateMessageStatusUIAsync(msg);
                _ = SaveStateAsync(); // keep pending/attempt metadata alive across offline/app-force-close
                bool ok = false;

                try
                {
                    // 👇 Posíláme správný typ
                    var dto = MapToDto(msg);
                    var retMsg = await _signalRService.SendChatMessage(dto);
                    if (retMsg != null)
                    {
                        switch (retMsg.Result)
                        {
                            case PRITENIX.ReturnValues.ResultEnum__OK_Error.OK:
                                ok = true;
                                break;

                            default:
                                ok = false;
                                break;
                        }
                    }
                    else
                        ok = false;
                }
                catch (Exception ex)
                {
                    // Ne-blokuj UI i v "neživém" stavu SignalR: jen vyhodnoť neúspěch a zkus to znovu s backoffem.
                    Console.WriteLine(ex);
                    ok = false;
                }


                if (ok)
                {
                    // Server příjem potvrdil; echo přijde přes OnIncomingFromHubAsync().
                    msg.Delivery = ChatDeliveryState.Sent;
                    msg.LastAttemptAt = DateTime.Now;
                    await UpdateMessageStatusUIAsync(msg);
                    _ = SaveStateAsync(); // persist final delivery-state changes into JS/File cache
                    return; // ukonči smyčku
                }
                else
                {
                    // ❗ Nepřipojeno (nebo chyba) → přepni do "Ne­odesláno / Připravuji...",
                    // počkej a zkus to znovu. Backoff zpomaluje opakování z ~3 s až do ~30 s.
                    msg.Delivery = ChatDeliveryState.Failed;
                    await UpdateMessageStatusUIAsync(msg);
                    _ = SaveStateAsync(); // retry metadata must survive next cold start / offline window

                    // Exponenciální backoff s jitterem (umírneně rychle na start, pak spořádaně)
                    var wait = NextBackoff(msg.SendAttempts);
                    // Cancellation during the wait ends the loop quietly. The finally block still
                    // clears the in-flight mark.
                    try { await Task.Delay(wait, token); } catch (TaskCanceledException) { return; }
                }
            }
        }
        finally
        {
            // Removing the Id lets a later queue call start a new loop for the same message, for
            // example a resend after reload.
            _inflight.Remove(msg.Id);
        }
    }

    /// <summary>
    /// Worked numbers: attempts 1 gives 2 s × 0.15..0.50 = 0.3..1 s, which is raised to 3 s.
    /// Attempts 4 gives 16 s × jitter = 2.4..8 s. From attempts 6 on, the 60 s cap applies and
    /// waits land between 9 and 30 s.
    /// </summary>
    private static TimeSpan NextBackoff(int attempts)
    {
        // ~2 s * 2^(attempts-1), max 60 s, násobeno jitterem 0.15..0.50
        var baseSec = Math.Pow(2, Math.Max(0, attempts - 1));
        var capped = Math.Min(60, 2 * baseSec);
        var jitter = 0.15 + (Random.Shared.NextDouble() * 0.35); // 0.15..0.50
        return TimeSpan.FromSeconds(Math.Max(3, capped * jitter)); // ≥3 s
    }

    private void CloseDrawer()
    {
        DrawerOpen = false;
    }
    private void ToggleDev()
    {
        ShowDev = !ShowDev;
    }
    void OnDrawerKeyDown(KeyboardEventArgs e)
    {
        // Both key names are checked because browsers report Escape as either "Escape" or "Esc".
        if (e.Key == "Escape" || e.Key == "Esc") CloseDrawer();
    }
    void SelectChat(string chatId)
    {
        // Opening a thread marks all its messages read and persists CurrentChatId. It also closes
        // the drawer on mobile.
        _globalData.CHAT_State.CurrentChatId = chatId;
        MarkAllRead(chatId);
        RebindUiMessages();
        _ = SaveStateAsync();
        CloseDrawer();
    }

    /// <summary>
    /// Examples: a time today gives "14:05", yesterday gives "včera", an earlier day this year
    /// gives "03.02.", and an older one gives "03.02.2023".
    /// </summary>
    string FormatInlineTime(DateTime dt)
    {
        // Inline čas v seznamu: dnešek → hodiny, včera → "včera", jinak krátké datum
        var now = DateTime.Now;
        var today = now.Date;
        var yest = today.AddDays(-1);
        if (dt.Date == today) return dt.ToString("HH:mm", _cs);
        if (dt.Date == yest) return "včera";
        if (dt.Year == now.Year) return dt.ToString("dd.MM.", _cs);
        return dt.ToString("dd.MM.yyyy", _cs);
    }

    IEnumerable<ChatThread> FilteredSortedChats()
    {
        var q = ChatSearch?.Trim();
        IEnumerable<ChatThread> items = _globalData.CHAT_State.Chats;

        if (!string.IsNullOrEmpty(q))
        {
            // Search matches the thread name or the last message text, ignoring case.
            items = items.Where(c => (c.ThreadName?.Contains(q, StringComparison.OrdinalIgnoreCase) ?? false) ||
                                     (c.Messages.LastOrDefault()?.Text?.Contains(q, StringComparison.OrdinalIgnoreCase) ?? false));
        }

        // Nejprve ty, které mají nepřečtené, pak dle času poslední zprávy desc
        return items
            .OrderByDescending(c => UnreadCount(c) > 0)
            .ThenByDescending(c => c.Messages.LastOrDefault()?.CreatedAt ?? DateTime.MinValue);
    }

    MarkupString Highlight(string? input)
    {
        var text = input ?? string.Empty;
        if (string.IsNullOrWhiteSpace(ChatSearch))
            return new MarkupString(HtmlEncoder.Default.Encode(text));

        // The search matches the text itself; each piece is HTML-encoded before <mark> is put
        // around the matches, because MarkupString renders raw HTML. Regex.Escape makes the search
        // text match literally, and the group keeps each match at an odd index of the split.
        var pattern = Regex.Escape(ChatSearch.Trim());
        var result = string.Concat(Regex.Split(text, $"({pattern})", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)
            .Select((part, i) => i % 2 == 1 ? $"<mark>{HtmlEncoder.Default.Encode(part)}</mark>" : HtmlEncoder.Default.Encode(part)));

        return new MarkupString(result);
    }
    static readonly Regex _urlRx = new Regex(@"(https?:\/\/[^\s]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    public class User
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
    }
}
