using PRITENIX.HUB;

namespace tech.pritenix.portal.Components.Pages
{
    /// <summary>
    /// What COMPONENT_OrderFooter's confirmed buttons hand on to: each role's send path of this page.
    /// </summary>
    public partial class Page_T07_SouhrnObjednavkyPoptavkyNabidky : IDisposable
    {
        private bool IsLogistikOnly => _globalData.ACTIVE_PowerUserItem is { IsOZ: false } p && (p.IsLogistik_A || p.IsLogistik_B || p.IsLogistik_C);

        /// <summary>OBJEDNAT (customer) sends at once; REALIZOVAT (staff) opens the sales rep's or logistics' send dialog.</summary>
        private Task FOOTER_SendOrder()
        {
            if (_globalData.MOD_APLIKACE__AppUserMode == AppUserMode.basic_user)
                return On_SEND_USER_OBJEDNAT();
            bool modified = !string.IsNullOrEmpty(_PageState.OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo);
            if (IsLogistikOnly)
                return modified ? OTEVRITDIALOG_LOGISTIK_OBJEDNAVKA_MODIFIKOVANA() : OTEVRITDIALOG_LOGISTIK_OBJEDNAVKA_NOVA();
            return modified ? OTEVRITDIALOG_OZ_OBJEDNAVKA_MODIFIKOVANA() : OTEVRITDIALOG_OZ_OBJEDNAVKA_NOVA();
        }

        /// <summary>POPTAT (customer) sends at once; DOTAZ (not activated) asks for a contact first.</summary>
        private Task FOOTER_SendInquiry()
        {
            if (_globalData.MOD_APLIKACE__AppUserMode == AppUserMode.basic_user)
                return On_SEND_USER_POPTAT();
            OpenContactDialog();
            return Task.CompletedTask;
        }

        /// <summary>NABÍDNOUT: the sales rep's offer to the customer, new or replacing the inquiry being modified.</summary>
        private Task FOOTER_SendOffer()
            => string.IsNullOrEmpty(_PageState.OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo) ? OTEVRITDIALOG_OZ_POPTAVKA_NOVA() : OTEVRITDIALOG_OZ_POPTAVKA_MODIFIKOVANA();

        private Task FOOTER_Delete()
        {
            ACTIVEORDER_Clear();
            return Task.CompletedTask;
        }
    }
}
