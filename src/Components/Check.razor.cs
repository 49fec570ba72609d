/*
 * Renders a fixed inline SVG, 12 pixels wide, made of two rotated white rectangles. It takes no
 * parameters and keeps no state, so the same static markup block is emitted on every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Authorization;

namespace PelroNia.Client.Components;

[Authorize]
public class Check : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<svg width=\"12\" viewBox=\"0 0 41 29\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\"><rect x=\"5.26318\" y=\"9.03516\" width=\"20.5344\" height=\"7.18717\" transform=\"rotate(47.08 5.26318 9.03516)\" fill=\"white\"></rect>\r\n<rect width=\"35.1439\" height=\"7.18717\" transform=\"matrix(-0.743355 0.668897 0.668897 0.743355 35.2671 0)\" fill=\"white\"></rect></svg>");
    }
}
