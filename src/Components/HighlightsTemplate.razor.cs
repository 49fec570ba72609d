/*
 * Lays out a flat collection of highlights as a repeating mosaic of nested divs and draws each
 * item with the Highlight component. Max bounds how far the loop walks and Passo is the step
 * between blocks. Each block places sixteen consecutive items in this order: pair, pair and big;
 * row of three; big, pair and pair; row of three. For each item, MustBePlayed chooses video
 * playback, and a stop reports the item's Id to SetRandomHighlightsPlay.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Authorization;
using PelroNiaAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelroNia.Client.Components;

[Authorize]
public class HighlightsTemplate : ComponentBase
{
    #region Parameters


    /// <summary>
    /// The default of 16 equals the number of positions one pass of the layout loop fills.
    /// </summary>
    [Parameter]
    public int Passo { get; set; } = 16;
    [Parameter]
    public int Max { get; set; }
    [Parameter]
    public ICollection<PelroNiaAPI.Highlight> Highlights { get; set; }
    [Parameter]
    public bool NotPublished { get; set; }
    [Parameter]
    public string ErrorText { get; set; }
    [Parameter]
    public Func<PelroNiaAPI.Highlight, bool> MustBePlayed { get; set; }

    [Parameter]
    public Func<double?, Task> SetRandomHighlightsPlay { get; set; }


    #endregion

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null or empty collection shows ErrorText in place of the mosaic.
        if (Highlights == null || Highlights.Count == 0)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "NoMatchesFoundText");
            builder.AddContent(2, ErrorText);
            builder.CloseElement();
            return;
        }

        // With Max 20 and the default step, passes start at 0 and 16. The second pass finds only
        // items 16 to 19, so it fills the first two pairs, and every later slot is empty and
        // skipped.
        for (int start = 0; start < Max; start += Passo)
        {
            // Offsets 0, 2, 4, 5, 8, 9, 11 and 13, with these Take counts, tile exactly the
            // sixteen positions after start.
            var firstPair = Highlights.Skip(start).Take(2);
            var secondPair = Highlights.Skip(start + 2).Take(2);
            var firstBig = Highlights.Skip(start + 4).Take(1);
            var firstRow = Highlights.Skip(start + 5).Take(3);
            var secondBig = Highlights.Skip(start + 8).Take(1);
            var thirdPair = Highlights.Skip(start + 9).Take(2);
            var fourthPair = Highlights.Skip(start + 11).Take(2);
            var secondRow = Highlights.Skip(start + 13).Take(3);

            // A wrapper row opens only when its leading slot has items, so a short final block
            // leaves no empty wrapper.
            if (firstPair.Any())
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "PGHighLightsDoubleR");
                RenderGroup(builder, 12, "PGHighLightsC", firstPair, false);
                if (secondPair.Any())
                    RenderGroup(builder, 13, "PGHighLightsC", secondPair, false);
                if (firstBig.Any())
                    RenderGroup(builder, 14, "PGHighLightsDoubleC", firstBig, true);
                builder.CloseElement();
            }

            if (firstRow.Any())
                RenderGroup(builder, 15, "PGHighLightsR", firstRow, false);

            if (secondBig.Any())
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "PGHighLightsDoubleR");
                RenderGroup(builder, 18, "PGHighLightsDoubleC", secondBig, true);
                if (thirdPair.Any())
                    RenderGroup(builder, 19, "PGHighLightsC", thirdPair, false);
                if (fourthPair.Any())
                    RenderGroup(builder, 20, "PGHighLightsC", fourthPair, false);
                builder.CloseElement();
            }

            if (secondRow.Any())
                RenderGroup(builder, 21, "PGHighLightsR", secondRow, false);
        }
    }

    /// <summary>
    /// OpenRegion gives each group its own sequence space, so the fixed numbers 0 to 7 inside can
    /// repeat across groups and loop passes without confusing the diff.
    /// </summary>
    private void RenderGroup(RenderTreeBuilder builder, int sequence, string cssClass, IEnumerable<PelroNiaAPI.Highlight> group, bool doubleHighlight)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", cssClass);
        foreach (var item in group)
        {
            builder.OpenComponent<Highlight>(2);
            builder.AddAttribute(3, "LocalHighlight", item);
            builder.AddAttribute(4, "DoubleHighlight", doubleHighlight);
            builder.AddAttribute(5, "NotPublished", NotPublished);
            builder.AddAttribute(6, "MustBePlayed", MustBePlayed(item));
            // The lambda captures this item, so stopping its video reports that item's Id.
            builder.AddAttribute(7, "OnStopped", new Action(async () => await SetRandomHighlightsPlay(item.Id)));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }
}
