/*
 * Decides where a back action leads. BackOf first pops the newest entry from the NavigationIntent
 * stack, which SetNavigationIntent fills and GetNavigationIntent peeks at. When that stack is
 * empty, BackOf takes the lowercased first path segment of the current page and looks it up in
 * ParticularCases. GetParticularCasesValue then picks a route from the login and the current match
 * held by ConfigService. A page whose segment is not in the table calls the JavaScript goBack
 * function and yields an empty string, and ClearIntent resets the stack.
 */
using PelroNia.Client.Auth;
using PelroNiaAPI;
using static PelroNia.Client.Model.States;

namespace PelroNia.Client.Services
{
    /// <summary>
    /// Works out where "back" leads: first from a stack of pages pushed with SetNavigationIntent,
    /// otherwise from the first path segment of the current page.
    /// </summary>
    public class BackService : Interfaces.IBackService
    {
        public ConfigService ConfService { get; set; }

        public ILoginService LoginService { get; set; }
        public Microsoft.JSInterop.IJSRuntime jsRuntime { get; set; }

        /// <summary>
        /// Used as a stack: SetNavigationIntent appends and BackOf removes from the end, so the
        /// most recently pushed page comes back first.
        /// </summary>
        public List<string> NavigationIntent { get; set; }

        /// <summary>
        /// Maps a lowercased first path segment to a case number for GetParticularCasesValue; the
        /// numbers that have no case of their own there (5, 6, 7, 9, 10) end in the default "home".
        /// </summary>
        public Dictionary<string, int> ParticularCases { get; set; }

        public BackService(ConfigService _Conf, ILoginService _Login, Microsoft.JSInterop.IJSRuntime _JS)
        {
            ConfService = _Conf;
            LoginService = _Login;
            this.jsRuntime = _JS;
            ParticularCases = new Dictionary<string, int>() ;
            ParticularCases.Add("gameprogress",1);
            ParticularCases.Add("createteam",2);
            ParticularCases.Add("wristband",3);
            ParticularCases.Add("creatematch",4);
            ParticularCases.Add("joinpopup",5);
            ParticularCases.Add("joinmatch",6);
            ParticularCases.Add("profile",7);
            ParticularCases.Add("gameprogresspending",8);
            ParticularCases.Add("addfriends",9);
            ParticularCases.Add("home",10);
            ParticularCases.Add("login",11);
            ParticularCases.Add("qr",12);

            NavigationIntent = new List<string>();
        }

        /// <summary>
        /// returns the page that the intended page has to go back to, a.k.a. the back destination
        /// </summary>
        /// <param name="page">page the user is currently on</param>
        /// <returns></returns>
        public async Task<string> BackOf(string page)
        {
            if (NavigationIntent.Count == 0)
            {
                string destination = "";
                // A null page skips the lookup and falls to the else branch; for example
                // "GameProgress/12" lowercases to "gameprogress/12", whose first segment selects
                // case 1.
                if (page?.Split('/')!= null && ParticularCases.ContainsKey(page.ToLower().Split('/')[0]))
                {
                     destination = await GetParticularCasesValue(page, ParticularCases[page.ToLower().Split('/')[0]]);
                }
                else
                {
                    // No route is computed here, so destination stays empty and the browser-side
                    // goBack function does the navigation.
                    await jsRuntime.InvokeAsync<string>("goBack",null);

                }

                return destination;


            }
            else
            {

                // Pop: read the last pushed entry, then remove it so that the next back goes one
                // step further down.
                var popped = NavigationIntent[NavigationIntent.Count - 1];

                // we get the possible destination
                NavigationIntent.RemoveAt(NavigationIntent.Count - 1);

                return popped;
            }

        }

        private async Task<string> GetParticularCasesValue(string page, int n)
        {
            LoginInfo? li = await LoginService.GetLogin();
            // Without a login the user id stays 0, so the ownership checks below compare Id_owner
            // against 0.
            double? userId = 0;
            if (li != null)
            {
                userId = li.Id;
            }
            Match? currentMatch = ConfService?.GetCurrentMatch();
            string destination = "";
            switch (n)
            {
                // The owner of a match that is started, created or has players added goes back to
                // team creation for that match; anyone else goes home.
                case 1:
                    //gameprogress
                    
                    if (currentMatch?.Id_owner == userId && (currentMatch.Status == (double)StatoPartita.Avviata || currentMatch.Status == (double)StatoPartita.Creata || currentMatch.Status == (double)StatoPartita.PlayersAggiunti))
                    {
                        destination = $"createteam/{currentMatch.Id}";
                    }
                    else
                        destination = "home";
                    break;
                case 2:
                    destination = "home";

                    break;
                // The owner returns to team creation, another user with a current match goes to
                // that match's join popup, and with no match the route is "Home".
                case 3:
                    //wristband
                    if (currentMatch?.Id_owner == userId)
                    {
                        destination = $"createteam/{currentMatch.Id}";
                    }
                    else if(currentMatch != null)
                    {
                        destination = $"joinpopup/{currentMatch.Id}";
                    }
                    else
                    {
                        destination = "Home";
                    }
                    break;
                // The route depends on the number of path segments. "creatematch" goes home, and
                // "creatematch/false" in any letter case also goes home. Any other two-segment
                // path, such as "creatematch/True", goes to "creatematch/False", as do three
                // segments. Any other count leaves the destination empty.
                case 4:
                    //creatematch
                    var len = page.Split('/').Length;
                    if (len == 1)
                    {
                        destination = "home";
                    }
                    else if (len == 2)
                    {
                        if (page.ToLower().Equals("creatematch/false"))
                        {
                            destination = "home";
                        }
                        else
                        {
                            destination = "creatematch/False";
                        }
                    }
                    else if (len == 3)
                    {
                        destination = "creatematch/False";
                    }

                    break;
                // Returns to the progress page of the current match, or home when no match is set.
                case 8:
                    //gameprogresspending
                    if (currentMatch == null)
                    {
                        destination = "home";
                    }
                    else
                    {
                        destination = $"gameprogress/{currentMatch.Id}";
                    }
                    break;
                case 11:
                    //login
                    destination = "LoginHome";
                    break;
                case 12:
                    destination = "Home";
                    break;
                default:
                    destination = "home";

                    break;
            }

            return destination;
        }

        /// <summary>
        /// sets the now current page NAVIGATION destination, a.k.a. the page in which we go back to
        /// </summary>
        public void SetNavigationIntent(string page)
        {
            NavigationIntent.Add(page);

        }

        /// <summary>
        /// gets the last page the user's been (NavigationIntent)
        /// </summary>
        public string GetNavigationIntent()
        {
            // Peeks at the top of the stack without removing it; an empty stack gives an empty
            // string.
            if (NavigationIntent.Count > 0)
            {
                return NavigationIntent[NavigationIntent.Count - 1];
            }
            return "";
        }

        public void ClearIntent()
        {
            if (NavigationIntent != null)
                NavigationIntent.Clear();
        }

        /// <summary>
        /// True only when more than one player has a confirmed or owner invite status, e.g. an
        /// owner plus one confirmed player counts 2; a null collection gives false.
        /// </summary>
        private bool HasInvited(ICollection<Player> Players)
        {
            int invited = 0;
            if (Players != null)
            {
                foreach (var p in Players)
                {
                    if (p.Invite_status == (double)StatoInvito.InvitoConfermato || p.Invite_status == (double)StatoInvito.InvitoOwner)
                    {
                        invited++;
                    }
                }
                if (invited > 1)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
