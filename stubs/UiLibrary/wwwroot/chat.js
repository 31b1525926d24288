// Stands in for the client script of the outside UI library's chat components: window.sfBlazor.ChatUI and
// window.sfBlazor.AIAssistView, the functions that SfChatUI and SfAIAssistView call through InvokeMethod.
// Each instance is kept by its dataId.
(function () {
    var sf = window.sfBlazor = window.sfBlazor || {};
    var MAX_EDITOR_HEIGHT = 160;

    function text(html) {
        var div = document.createElement('div');
        div.innerHTML = (html || '').replace(/<br\s*\/?>|<\/(p|div|li|pre|h\d)>/gi, '$&\n');
        return div.textContent.trim();
    }

    function copy(value) {
        if (navigator.clipboard && window.isSecureContext) {
            return navigator.clipboard.writeText(value).catch(function () { copyByCommand(value); });
        }
        copyByCommand(value);
    }

    function copyByCommand(value) {
        var area = document.createElement('textarea');
        area.value = value;
        area.style.position = 'fixed';
        area.style.opacity = '0';
        document.body.appendChild(area);
        area.select();
        document.execCommand('copy');
        area.remove();
    }

    // The editor's content as HTML; an editor that holds only blank lines gives ''.
    function editorValue(editor) {
        if (!editor) return '';
        var html = editor.innerHTML;
        if (!editor.innerText.trim() && !editor.querySelector('img, .e-mention-chip')) {
            if (html) editor.innerHTML = '';
            return '';
        }
        return html.replace(/(<br\s*\/?>)+$/i, '');
    }

    function setEditorValue(editor, value) {
        if (!editor) return;
        editor.innerHTML = value || '';
        editor.focus();
        var range = document.createRange();
        range.selectNodeContents(editor);
        range.collapse(false);
        var selection = window.getSelection();
        selection.removeAllRanges();
        selection.addRange(range);
    }

    function pastePlainText(e) {
        e.preventDefault();
        var value = (e.clipboardData || window.clipboardData).getData('text/plain');
        document.execCommand('insertText', false, value);
    }

    // Grows the editor with its content up to MAX_EDITOR_HEIGHT; tells .NET when it spans more than one line.
    // Returns true when the content needs a scrollbar.
    function resize(inst) {
        var editor = inst.editor;
        if (!editor) return false;
        editor.style.height = 'auto';
        var full = editor.scrollHeight;
        editor.style.height = Math.min(full, MAX_EDITOR_HEIGHT) + 'px';
        var lineHeight = parseFloat(getComputedStyle(editor).lineHeight) || 20;
        var expanded = full > lineHeight * 1.8 + 16;
        if (expanded !== inst.expanded) {
            inst.expanded = expanded;
            inst.dotNetRef && inst.dotNetRef.invokeMethodAsync('FooterClassesHandler', expanded, true).catch(function () { });
        }
        return full > MAX_EDITOR_HEIGHT;
    }

    // Scrolls now and again once the render that follows the call has reached the page.
    function scrollToEnd(el) {
        if (!el) return;
        var go = function () { el.scrollTop = el.scrollHeight; };
        go();
        setTimeout(go, 60);
        setTimeout(go, 250);
    }

    // Enter sends (the component's keydown handler): the editor must not take it as a new line too.
    function enterSends(e) {
        if (e.key === 'Enter' && !e.shiftKey) e.preventDefault();
    }

    function bindEditor(inst) {
        inst.editor = document.getElementById(inst.textAreaID);
        if (inst.editor) inst.editor.addEventListener('paste', pastePlainText);
        if (inst.editor) inst.editor.addEventListener('keydown', enterSends);
    }

    function unbindEditor(inst) {
        if (inst.editor) inst.editor.removeEventListener('paste', pastePlainText);
        if (inst.editor) inst.editor.removeEventListener('keydown', enterSends);
        inst.editor = null;
    }

    var chats = {};
    function chat(dataId) { return chats[dataId] || {}; }
    function wrapper(dataId) { var el = chat(dataId).element; return el && el.querySelector('.e-message-wrapper'); }

    sf.ChatUI = {
        initialize: function (o) {
            var inst = chats[o.dataId] = { element: o.element, dotNetRef: o.dotNetRef, textAreaID: o.textAreaID, messageTemplate: o.messageTemplate };
            bindEditor(inst);
        },
        destroy: function (dataId) {
            if (chats[dataId]) unbindEditor(chats[dataId]);
            delete chats[dataId];
        },
        updateTextAreaEle: function (dataId) {
            var inst = chats[dataId];
            if (!inst) return;
            unbindEditor(inst);
            bindEditor(inst);
        },
        getViewportHeight: function (dataId) {
            var w = wrapper(dataId);
            return w ? Math.round(w.clientHeight) : 0;
        },
        getFooterValue: function (o) { return editorValue(chat(o.dataId).editor); },
        emptyFooterValue: function (dataId) { var e = chat(dataId).editor; if (e) e.innerHTML = ''; },
        updateTextArea: function (dataId) { return chats[dataId] ? resize(chats[dataId]) : false; },
        setFocus: function (dataId) { var e = chat(dataId).editor; if (e) setEditorValue(e, e.innerHTML); },
        isMentionPopupOpen: function (dataId) {
            var el = chat(dataId).element;
            return !!(el && el.querySelector('.e-chat-mention.e-popup-open'));
        },
        handleCopySupport: function (o) { copy(text(o.textToCopy)); },
        checkBottom: function (dataId) {
            var w = wrapper(dataId);
            return !w || w.scrollHeight - w.scrollTop - w.clientHeight < 5;
        },
        activateScrollToBottom: function (dataId) { scrollToEnd(wrapper(dataId)); },
        // Distance scrolled from the top: 0 means the oldest loaded message is in view.
        getScrollHeight: function (dataId) { var w = wrapper(dataId); return w ? w.scrollTop : 0; },
        // Distance from the bottom, kept while older messages are put above.
        getScrollPosition: function (dataId) { var w = wrapper(dataId); return w ? w.scrollHeight - w.scrollTop : 0; },
        updateScrollPosition: function (o) {
            var w = wrapper(o.dataId);
            if (!w) return;
            var keep = function () { w.scrollTop = w.scrollHeight - o.scrollPosition; };
            keep();
            setTimeout(keep, 60);
        },
        scrollToMessage: function (o) {
            var item = document.getElementById(o.messageId);
            if (!item) return;
            item.scrollIntoView({ block: 'center', behavior: 'smooth' });
            item.classList.add('e-highlight');
            setTimeout(function () { item.classList.remove('e-highlight'); }, 1200);
        },
        handleMessageMouseEvents: function (o) {
            var item = document.getElementById(o.messageItemID);
            if (!item) return;
            sf.ChatUI.hideMessageToolbar(o.dataId);
            if (o.isMouseOver) item.classList.add('e-show-toolbar');
        },
        hideMessageToolbar: function (dataId) {
            var el = chat(dataId).element;
            if (!el) return;
            el.querySelectorAll('.e-message-item.e-show-toolbar').forEach(function (i) { i.classList.remove('e-show-toolbar'); });
        }
    };

    var assists = {};
    function assist(dataId) { return assists[dataId] || {}; }

    function copyButton(pre) {
        var button = document.createElement('button');
        button.type = 'button';
        button.className = 'e-code-copy';
        button.title = 'Copy';
        button.textContent = 'Copy';
        button.addEventListener('click', function () {
            var code = pre.cloneNode(true);
            code.querySelectorAll('.e-code-copy').forEach(function (b) { b.remove(); });
            copy(code.innerText);
            button.textContent = 'Copied';
            setTimeout(function () { button.textContent = 'Copy'; }, 1000);
        });
        return button;
    }

    sf.AIAssistView = {
        initialize: function (o) {
            var inst = assists[o.dataId] = { element: o.element, dotNetRef: o.dotNetRef, textAreaID: o.textAreaID };
            bindEditor(inst);
            if (o.value && inst.editor) inst.editor.innerHTML = o.value;
        },
        destroy: function (dataId) {
            if (assists[dataId]) unbindEditor(assists[dataId]);
            delete assists[dataId];
        },
        bindTextAreaEvent: function (dataId) { if (assists[dataId]) bindEditor(assists[dataId]); },
        unBindTextAreaEvent: function (dataId) { if (assists[dataId]) unbindEditor(assists[dataId]); },
        bindPreTagCopy: function (dataId) {
            var el = assist(dataId).element;
            if (!el) return;
            el.querySelectorAll('.e-content-body pre').forEach(function (pre) {
                if (!pre.querySelector('.e-code-copy')) pre.appendChild(copyButton(pre));
            });
        },
        unBindPreTagCopy: function (dataId) {
            var el = assist(dataId).element;
            if (el) el.querySelectorAll('.e-code-copy').forEach(function (b) { b.remove(); });
        },
        getFooterValue: function (o) { return editorValue(assist(o.dataId).editor); },
        emptyFooterValue: function (dataId) { var e = assist(dataId).editor; if (e) e.innerHTML = ''; },
        updateFooterValue: function (o) { setEditorValue(assist(o.dataId).editor, o.value); },
        updateTextArea: function (dataId) { return assists[dataId] ? resize(assists[dataId]) : false; },
        copyHandler: function (value) { copy(text(value)); },
        updateScrollPosition: function (dataId) {
            var el = assist(dataId).element;
            scrollToEnd(el && el.querySelector('.e-view-container'));
        },
        initiateUpload: function (dataId) {
            var el = assist(dataId).element;
            var input = el && el.querySelector('.e-assist-file-upload input[type=file]');
            if (input) input.click();
        }
    };
})();
