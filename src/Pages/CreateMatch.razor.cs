/*
 * Blazor page where a signed-in user picks a sport center, a field, a date and a time, and then
 * creates a match. The center list comes from ConfigService or from a server search. Typing in
 * SearchString triggers a new search and switches the route between browsing and searching.
 * OnParametersSet uses the CenterID route value to select a center from the list that is already
 * loaded. Create checks the inputs, combines date and time, sends the request, stores the new
 * match in ConfigService and moves on to CreateTeam with the match id.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using PelroNiaAPI;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Radzen;
using Radzen.Blazor;
using Telerik.Blazor.Components;
using System;
using PelroNia.Client.Components;
using PelroNia.Client.Model;

namespace PelroNia.Client.Pages
{
    [Authorize]
    [Route("/CreateMatch")]
    [Route("/CreateMatch/{IsSearching:bool}")]
    [Route("/CreateMatch/{IsSearching:bool}/{CenterID:double}")]
    public partial class CreateMatch : PGPage
    {
        /// <summary>
        /// Backing field for SearchString; it stays null until the setter first runs.
        /// </summary>
        string _searchString;
        [Parameter]
        public double CenterID { get; set; }

        [Parameter]
        public bool IsSearching { get; set; }

        public bool ShowMap = false;

        public string SearchString
        {
            get { return _searchString; }
            set
            {
                // Prev keeps the old mode so navigation happens only when the mode flips: typing
                // "a" into an empty box goes to CreateMatch/True/0, while typing "ab" next does
                // not navigate.
                bool Prev = IsSearching;
                // Only the empty string means not searching; a null value counts as searching.
                if (value == "")
                    IsSearching = false;
                else
                    IsSearching = true;
                _searchString = value;
                // The reload is fired without awaiting it, so results come in after the setter
                // returns. Typing can start overlapping loads; only the one for the text typed
                // last sets Centri.
                InvokeAsync(() => LoadSportCenters(true));
                if (Prev != IsSearching)
                    GoToPage(url: $"CreateMatch/{IsSearching}/0");
            }
        }

        /// <summary>
        /// Set only by LoadSportCenters, either from ConfigService or from a search reply.
        /// </summary>
        public ICollection<SportCenter> Centri { get; private set; }

        public SportCenter SelectedCentro { get; set; } = null;

        /// <summary>
        /// Create refuses to send a request while this is null.
        /// </summary>
        public double? SelectedField { get; set; } = null;

        public Match CreatedMatch { get; set; }

        public bool IsMatchCreated { get; set; } = false;

        /// <summary>
        /// Data selezionata.
        /// Di default la data selezionata è la data corrente alle 00:00:00
        /// </summary>
        public DateTime SelectedDate { get; set; } 
        = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

        /// <summary>
        /// Min and Max share the date 1 Jan 1900 and differ only in time of day, 10:00 and 23:30.
        /// </summary>
        public DateTime Min = new DateTime(1900, 1, 1, 10, 0, 0, 0);
        public DateTime Max = new DateTime(1900, 1, 1, 23, 30, 0, 0);
        /// <summary>
        /// Create reads only the Hour and Minute of this value.
        /// </summary>
        public DateTime SelectedTime { get; set; } = DateTime.Now;

        public bool HasFields { get; set; } = false;

        public TelerikTimePicker<DateTime> TimePicker { get; set; }
        public TelerikCalendar DatePicker;

        /// <summary>
        /// Callback eseguito al caricamento della pagina.
        /// </summary>
        /// <returns></returns>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // The argument is true when ConfigService reports that the map message has not yet
            // been shown; the coordinates are copied only when a position comes back.
            await GetLocation(!ConfigService.HasShownMapMessage());
            if (geolocationPosition != null)
            {
                NoGpsLat = geolocationPosition.Coords.Latitude;
                NoGpsLong = geolocationPosition.Coords.Longitude;
                GeolocationActive = true;
            }
            else
            {
                GeolocationActive = false;
            }

            SelectedCentro = null;
            await LoadSportCenters();
        }

        /// <summary>
        /// Metodo per caricare i centri a disposizione.
        /// </summary>
        /// <returns></returns>
        public async Task LoadSportCenters(bool search = false)
        {
            // Centri is reset from ConfigService on every call, search or not; in search mode it
            // is replaced again only by a matching reply.
            Centri = ConfigService.GetSportCenters(false);

            // The branch is also taken when the cached list is null, so a search runs even with
            // SearchString unset. ShowMap goes false, then true, with a render request after each
            // step, so anything shown under ShowMap is rebuilt for the new Centri.
            if (Centri != null && !search)
            {
                ShowMap = false;
                StateHasChanged();
                ShowMap = true;
                StateHasChanged();
            }
            else
            {
                // The text is captured before the await so the reply can be compared with what the
                // box holds when the reply arrives.
                var searchText = SearchString;
                await ExecuteServiceAsync(
                    async () =>
                    {
                        var request = new GetSportCentersRequest
                        {
                            Search_string = searchText,
                            Search_type = 1
                        };

                        return await Client.GetSportCentersAsync(request);
                    },
                    async r =>
                    {
                        // Status 0 means the server refused the call. In that case, or for a
                        // reply to text since changed, Centri keeps its previous value.
                        if (r.Status == (double)PGResultEnum.Error)
                        {
                            PopError(r.Message, null, true, true);
                        }
                        else if (searchText == SearchString)
                        {
                            Centri = r.Items;
                            ShowMap = false;
                            StateHasChanged();
                            ShowMap = true;
                            StateHasChanged();
                        }
                    }
                );
            }

        }

        protected override async void OnParametersSet()
        {
            await GetLocation(!ConfigService.HasShownMapMessage());
            // CenterID 0 means no center, which is the value the SearchString setter puts in the
            // route.
            if (CenterID != 0)
            {
                if (Centri?.Count > 0)
                {
                    // FirstOrDefault gives null when no center has that id, which clears the
                    // selection.
                    SelectedCentro = Centri.Where(c => c.Id == CenterID)?.FirstOrDefault();
                }
            }

            StateHasChanged();
        }


        public async void SelectCentro(RadzenGoogleMapMarker marker)
        {
            // The marker title must hold the center id as text; a non-numeric title makes
            // double.Parse throw.
            SelectCentroAsync(double.Parse(marker.Title));
        }

        public void SelectCentroAsync(double id)
        {
            SelectedCentro = Centri.Where(c => c.Id.Value == id)?.FirstOrDefault();

            // The action runs at once; a navigation error is shown with PopError, and HasFields is
            // still recomputed afterwards.
            new Action(() => {
                try
                {
                    GoToPage(url: $"CreateMatch/False/{id}");
                }
                catch (Exception ex)
                {
                    PopError(ex.Message);
                }

                // A null center, null Fields or an empty list all give false, because a null count
                // compared with 0 is false.
                HasFields = SelectedCentro?.Fields?.Count > 0;
            })();
        }

        public async Task Create()
        {
            // This compares against the default DateTime, 1 Jan 0001 at midnight, as text.
            if (SelectedDate.ToString() == new DateTime().ToString())
            {
                PopError("Data non selezionata!");
                return;
            }

            // A default DateTime has a time of midnight, so a chosen time of 00:00 is also
            // rejected as not selected.
            if (SelectedTime.ToShortTimeString() == new DateTime().ToShortTimeString())
            {
                PopError("Orario non selezionato!");
                return;
            }

            // Sommo gli orari selezionati alla data esistente
            SelectedDate = SelectedDate.Date.AddHours(SelectedTime.Hour);
            // Starting from SelectedDate.Date stops a repeated call from adding the time twice;
            // for example, a chosen time of 18:30 on any day gives that day at 18:30, with seconds
            // dropped.
            SelectedDate = SelectedDate.AddMinutes(SelectedTime.Minute);

            if (SelectedField == null)
            {
                PopError("Campo non selezionato!");
                return;
            }

            DateTime start = SelectedDate;
            // A start more than five minutes in the past is rejected: at 18:00, 17:56 passes and
            // 17:54 fails.
            if (start.Month == 0 || start.Year == 0 || start.Day == 0 || start.Hour < 0 || (SelectedDate < DateTime.Now.AddMinutes(-5)))
            {
                PopError("Data o ora non corretti!");
                return;
            }

            await ExecuteServiceAsync(
                    async () =>
                    {
                        var request = new DoCreateMatchRequest
                        {
                            Id_campo = SelectedField,
                            Time_start = SelectedDate
                        };

                        return await Client.DoCreaMatchAsync(request);
                    },
                    async r =>
                    {
                        if (r.Status == (double)PGResultEnum.Error)
                        {
                            PopError(r.Message, null, true, true);
                        }
                        else
                        {
                            CreatedMatch = r.Match;
                            // The match is stored in ConfigService before navigating, and the
                            // route carries only its id.
                            ConfigService.SetCurrentMatch(r.Match);
                            IsMatchCreated = true;
                            GoToPage(url: $"CreateTeam/{CreatedMatch.Id}");
                        }
                    }
                );

        }

    }
}
