using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace PelroNia.Client
{
    /// <summary>
    /// [Authorize] applies to this class only; other components carry their own attribute.
    /// </summary>
    [Authorize]
    public partial class _Imports
    {
        
    }
}
