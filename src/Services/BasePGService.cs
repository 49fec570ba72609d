/*
 * Shows error pop-ups through the injected ModalService, replacing timeout text and, when an HTTP
 * status is supplied, choosing a generic authentication or connection message instead of the
 * caller's text.
 */
using PelroNiaAPI;
using System.Net;

namespace PelroNia.Client.Services
{
    public class BasePGService
    {
        public BasePGService(ModalService modalService)
        {
            ModalService = modalService;
        }

        public ModalService ModalService { get; set; }

        protected void PopError(string e, int? Status = null, Func<string, string>? Translate = null)
        {
            if(e.Contains("timedout"))
            {
                e = "Errore di connessione";
            }

            // Without a translator, texts are shown unchanged.
            if (Translate == null)
            {
                Translate = new Func<string, string>((string s) => { return s; });
            }

            // Only without a status is the caller's message shown; with one, e is ignored, 401
            // gives the authentication message and any other status the connection message.
            if (Status == null)
            {
                ModalService.ShowPopUp(Translate("Error"), Translate(e));
            }
            else
            {
                string myErrorToShow = "";
                if (Status != null && Status == (int)HttpStatusCode.Unauthorized)
                {
                    myErrorToShow = Translate("Errore di autenticazione");
                }
                else
                {
                    myErrorToShow = Translate("Errore di connessione");
                }
                ModalService.ShowPopUp(Translate("Error"), myErrorToShow);
            }
        }

    }

}
