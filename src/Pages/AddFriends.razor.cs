/*
 * Razor page component, reachable at /AddFriends for signed-in users, that lists players suggested
 * by the API client for a search text and lets the user follow or unfollow each one. The list
 * loads once at initialization and again whenever the search box text changes through the
 * SearchString setter. Each load keeps its own copy of the text, so a late reply for older text is
 * dropped. Following or unfollowing calls the service and then reloads the whole list, so the
 * buttons show fresh states. The markup is built by hand in BuildRenderTree inside a BackLayout,
 * with an invite button after the third player or at the end of shorter lists.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using JSR = BrowserInterop.Geolocation.JSRuntimeExtensions;
using PelroNia.Client.Shared.PageLayouts;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using PelroNia.Client.Shared;
using PelroNiaAPI;
using PelroNia.Client.Model;

namespace PelroNia.Client.Pages
{
    [Authorize]
    [Route("/AddFriends")]
    public class AddFriends : PGPage
    {

        /// <summary>
        /// Starts as null, so the load at initialization sends a null search text.
        /// </summary>
        private string _searchString;
        public string SearchString
        {
            get => _searchString;
            set
            {
                // Stored before the reload starts, so LoadPlayers reads the new text.
                _searchString = value;
                // Setting the text starts a reload of the players without awaiting it, so every
                // keystroke that changes the value issues its own request. Only the response for
                // the text typed last sets the list.
                InvokeAsync(async () => await LoadPlayers());
            }
        }
        /// <summary>
        /// Null until the first successful load; while null, the body renders only the invite
        /// button.
        /// </summary>
        public ICollection<PelroNiaAPI.Player> Players { get; set; }

        /// <summary>
        /// Awaits the base initialization before the first load; that load runs with a null search
        /// text because nothing has been typed yet.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            await LoadPlayers();
        }

        public async Task LoadPlayers()
        {
            // The text is copied before the call so the callback can compare it with SearchString
            // when the reply arrives. For example, typing "an" then "ann" sends two requests, and
            // a late reply for "an" no longer matches and is ignored.
            var searchText = SearchString;
            await ExecuteServiceAsync(async () => await Client.GetSuggestedPlayersAsync(new GetSuggestedPlayersRequest() { Search_string = searchText, Match_id = 0 }), async response =>
            {
                // Status 0 is the failure signal from the service. In that case the current list
                // stays as it was. On success, a null Items, or a reply for text since changed,
                // also leaves the previous list in place rather than clearing it.
                if (response.Status == (double)PGResultEnum.Error)
                    PopError(response.Message);
                else
                if (response?.Items != null && searchText == SearchString)
                    Players = response.Items;
            });
        }


        public async Task FollowUnfollow(PelroNiaAPI.Player p)
        {
            // Azione flips the current state: a player with Userfollow 1 sends 0, and any other
            // value sends 1. The player id is cast to double for the request.
            await ExecuteServiceAsync(async () => await Client.SetUserFollowAsync(new SetUserFollowRequest() { Azione = p.Userfollow == 1 ? 0 : 1, Id_utente = (double)p.Id }), async response =>
            {
                if (response.Status == (double)PGResultEnum.Error)
                {
                    PopError(response.Message);
                }
                else
                {
                    // Reloads with the current search text instead of editing p, so the button
                    // label and class come from the server's new Userfollow values.
                    await LoadPlayers();
                }
            });
        }

        /// <summary>
        /// Label and class both key on Userfollow being 1, so they agree with the Azione that
        /// FollowUnfollow would send on the next click.
        /// </summary>
        public string GetActionName(PelroNiaAPI.Player p)
        {
            if (p.Userfollow != 1)
                return Translate("Follow");
            return Translate("Following");
        }
        /// <summary>
        /// The result is appended to the button's fixed classes; the empty string adds nothing but
        /// a trailing space.
        /// </summary>
        public string GetActionClass(PelroNiaAPI.Player p)
        {
            if (p.Userfollow != 1)
                return "";
            return "Primary";
        }

        /// <summary>
        /// Fragment for the invite button, created anew on each access and inserted into the body
        /// by BuildRenderTree. Its sequence numbers start at 0 because a nested fragment numbers
        /// its own frames. Clicking calls Share on the base page.
        /// </summary>
        private RenderFragment InviteFriend => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "PGTeamPlayer PGFlexRow PGItem PGWAShare");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "PGTeamPlayerBody PGFlexCol PGPlayerShare");
            builder.OpenComponent<TelerikButton>(4);
            builder.AddAttribute(5, "Class", "PGButton ShareButton");
            builder.AddAttribute(6, "ButtonType", ButtonType.Button);
            builder.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await Share()));
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(9, "div");
                content.AddAttribute(10, "class", "PGTeamPlayerBody PGFlexRow ShareButtonDiv");
                content.OpenElement(11, "span");
                content.AddAttribute(12, "class", "ShareText");
                content.AddContent(13, Translate("INVITE A FRIEND"));
                content.CloseElement();
                // Empty div styled only by its class, so it is added as raw markup.
                content.AddMarkupContent(14, "<div class=\"ShareLogo\"></div>");
                content.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        };

        /// <summary>
        /// BackLayout receives two fragments: Header holds the search box, and Body holds the
        /// player rows and the invite button.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BackLayout>(0);
            builder.AddAttribute(1, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(2, "div");
                header.AddAttribute(3, "class", "PGSearchBar");
                header.AddMarkupContent(4, "<i id=\"fass\" class=\"fas fa-search\"></i>");
                header.OpenComponent<TelerikTextBox>(5);
                header.AddAttribute(6, "PlaceHolder", "Find your friends");
                header.AddAttribute(7, "Value", SearchString);
                // Every change goes through the SearchString setter, which starts a reload. Value,
                // ValueChanged and ValueExpression together form the two-way binding that the text
                // box expects.
                header.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SearchString = value));
                header.AddAttribute(9, "ValueExpression", (Expression<Func<string>>)(() => SearchString));
                header.CloseComponent();
                header.CloseElement();
            }));
            builder.AddAttribute(10, "Body", (RenderFragment)(body =>
            {
                // While Players is null, only the invite button is shown. An empty list also ends
                // up with just the invite button, through the Count check below.
                if (Players != null)
                {
                    int count = 0;
                    foreach (var p in Players)
                    {
                        body.OpenElement(11, "div");
                        body.AddAttribute(12, "class", "PGNotifications PGFlexRow PGItem");
                        body.OpenElement(13, "div");
                        body.AddAttribute(14, "class", "PGNotificationBody PGFlexRow");
                        // With a non-empty profile link, both the avatar here and the name below
                        // are wrapped in links to it; otherwise they are plain elements.
                        if (!string.IsNullOrEmpty(p?.Userprofile))
                        {
                            body.OpenElement(15, "a");
                            body.AddAttribute(16, "href", p.Userprofile);
                            body.OpenElement(17, "div");
                            body.AddAttribute(18, "class", "PGIcon");
                            body.AddAttribute(19, "style", "background-image:url('" + p.Logo + "')");
                            body.CloseElement();
                            body.CloseElement();
                        }
                        else if (p != null)
                        {
                            body.OpenElement(20, "div");
                            body.AddAttribute(21, "class", "PGIcon");
                            body.AddAttribute(22, "style", "background-image:url('" + p.Logo + "')");
                            body.CloseElement();
                        }
                        body.OpenElement(23, "div");
                        body.AddAttribute(24, "class", "PGNotificationName PGFlexCol");
                        body.AddAttribute(25, "style", "margin-left:10px");
                        if (!string.IsNullOrEmpty(p?.Userprofile))
                        {
                            body.OpenElement(26, "strong");
                            body.OpenElement(27, "a");
                            body.AddAttribute(28, "class", "ProfileLink");
                            body.AddAttribute(28, "href", p.Userprofile);
                            body.AddContent(29, p.Nome);
                            body.AddContent(30, " ");
                            body.AddContent(31, p.Cognome);
                            body.CloseElement();
                            body.CloseElement();
                        }
                        else
                        {
                            body.OpenElement(32, "strong");
                            body.AddContent(33, p.Nome);
                            body.AddContent(34, " ");
                            body.AddContent(35, p.Cognome);
                            body.CloseElement();
                        }
                        body.CloseElement();
                        body.CloseElement();
                        // Button class and label come from GetActionClass and GetActionName, so a
                        // followed player shows the Primary style and the Following label.
                        body.OpenComponent<TelerikButton>(36);
                        body.AddAttribute(37, "Class", "PGButton PGButtonNotification PGItemAction " + GetActionClass(p));
                        body.AddAttribute(38, "ButtonType", ButtonType.Button);
                        // The lambda captures this row's p, so each button acts on its own player.
                        body.AddAttribute(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await FollowUnfollow(p)));
                        body.AddAttribute(40, "ChildContent", (RenderFragment)(content =>
                        {
                            content.AddContent(41, GetActionName(p));
                        }));
                        body.CloseComponent();
                        body.CloseElement();
                        // count tracks rendered rows, so the invite button lands right after the
                        // third row. With 5 players, it sits between rows 3 and 4.
                        if (++count == 3)
                            body.AddContent(42, InviteFriend);
                    }
                    // Lists of 0 to 2 players never reach count 3, so the button is added after
                    // the last row instead. With exactly 3 players, the check above has already
                    // placed it and this test is false, so it appears once.
                    if (Players.Count < 3)
                        body.AddContent(43, InviteFriend);
                }
                else
                {
                    body.AddContent(44, InviteFriend);
                }
            }));
            builder.CloseComponent();
        }

    }
}
