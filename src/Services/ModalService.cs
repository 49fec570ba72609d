/*
 * Shows modal pop-ups by raising OnShow with a PopUpData, except for messages containing
 * "typeerror" in any letter case, which are only logged. The IsShowingPopup flag suppresses
 * further plain messages while one is open; OK or Cancel callbacks and ClosePopUp clear it, and
 * ClosePopUp also raises OnHide.
 */
using System;
using System.Linq;
using PelroNia.Client.Services;

namespace PelroNia.Client.Services
{
    public class PopUpData
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public Action OnOK { get; set; }
        public Action OnCancel { get; set; }
        public string OnOkText { get; set; }
        public string OnCancelText { get; set; }
        public bool ImportantPopup { get; set; } = false;
    }
    public class ModalService
    {
        private bool IsShowingPopup;
       
        public void ShowPopUp(string title, string text, Action onOK = null, Action onCancel = null, string onOkText = null, string onCancelText = null ,bool ImportantPopup = false)
        {
            // "TypeError: Failed to fetch" matches both checks, so it logs two lines and then
            // returns at the second check.
            if (text.ToLower().Contains("typeerror: failed to fetch"))
            {
                System.Console.WriteLine("*** Failed to fetch blocked");
            }
            if (text.ToLower().Contains("typeerror"))
            {
                System.Console.WriteLine("*** TypeError blocked");
                return;
            }
            // A message with an OK or Cancel callback is always shown, even while another pop-up
            // is open.
            if(!IsShowingPopup|| onOK!=null||onCancel!=null) //Avgrens antall popups ved feil (f. eks ved feil på api callback)
            {
                // Delegate combination puts autohide first, and autohide + null is just autohide,
                // so OK always clears the flag.
                Action autohide = () =>
                {
                    IsShowingPopup = false;
                };
                IsShowingPopup = true;
                if (onCancel != null)
                {
                    OnShow?.Invoke(this, new PopUpData { Title = title, Text = text, OnOK = autohide + onOK, OnCancel = autohide + onCancel, OnOkText = onOkText, OnCancelText = onCancelText, ImportantPopup = ImportantPopup });
                }
                else
                {
                    // OnCancel stays null here, so the flag is cleared only by OK or ClosePopUp.
                    OnShow?.Invoke(this, new PopUpData { Title = title, Text = text, OnOK = autohide + onOK, OnOkText = onOkText, OnCancelText = onCancelText , ImportantPopup= ImportantPopup });
                }
            }
        }
        /// <summary>
        /// Resets IsShowingPopup as a button press does, so later plain messages show again.
        /// </summary>
        public void ClosePopUp()
        {
            IsShowingPopup = false;
            OnHide?.Invoke(this, null);
        }

        public event EventHandler<PopUpData> OnShow;
        public event EventHandler OnHide;
    }
}
