/*
 * Renders one highlight in one of two ways: as an autoplaying, muted video inside a link, or as a
 * link whose background is the thumbnail. A caption span sits on top in both cases. MustBePlayed
 * picks the video form, and DoubleHighlight switches every CSS class to its Double variant.
 * NotPublished replaces the title with the publish time. The parent receives OnStopped when the
 * video ends or pauses.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Authorization;
using System;

namespace PelroNia.Client.Components;

[Authorize]
public class Highlight : ComponentBase
{
    #region Parameters


    [Parameter]
    public bool DoubleHighlight { get; set; }
    [Parameter]
    public PelroNiaAPI.Highlight LocalHighlight { get; set; }
    [Parameter]
    public bool MustBePlayed { get; set; }
    [Parameter]
    public Action OnStopped { get; set; }
    [Parameter]
    public bool NotPublished { get; set; }


    #endregion

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no highlight nothing is rendered, so later code can read LocalHighlight without
        // null checks.
        if (LocalHighlight == null)
            return;

        string caption = LocalHighlight.Title;
        // Unpublished items show the publish time as day/month and hour:minute (no year) instead
        // of the title. The caption stays empty when no publish date is set.
        if (NotPublished)
        {
            caption = "";
            if (LocalHighlight.Date_publish.HasValue)
                caption = LocalHighlight.Date_publish.Value.ToString("dd/MM - HH:mm");
        }

        if (MustBePlayed)
        {
            // The video branch uses sequence numbers 0 to 20 and the image branch uses 21 to 32.
            // Because they never overlap, the diff replaces the element on a switch instead of
            // patching one form into the other.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", GetHighlightClassName());
            builder.OpenElement(2, "a");
            builder.AddAttribute(3, "href", LocalHighlight.Url_highlight);
            builder.OpenElement(4, "video");
            builder.AddAttribute(5, "id", LocalHighlight.Id);
            builder.AddAttribute(6, "class", GetHighlightVideoClassName());
            // Autoplay is paired with muted and playsinline, which browser autoplay policies
            // commonly need for playback without a user gesture. The oncanplay script sets muted
            // again once the video can play.
            builder.AddAttribute(7, "autoplay");
            builder.AddAttribute(8, "muted");
            // Ending and pausing both raise OnStopped, so the parent hears of either stop.
            builder.AddAttribute(9, "onended", OnStopped);
            builder.AddAttribute(10, "onpause", OnStopped);
            builder.AddAttribute(11, "oncanplay", "this.muted=true");
            builder.AddAttribute(12, "webkit-playsinline");
            builder.AddAttribute(13, "playsinline");
            builder.OpenElement(14, "source");
            builder.AddAttribute(15, "src", LocalHighlight.Video_url);
            builder.AddAttribute(16, "type", "video/mp4");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(17, " ");
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", GetHighlightTextClassName());
            builder.AddContent(20, caption);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(21, "a");
        builder.AddAttribute(22, "href", LocalHighlight.Url_highlight);
        builder.AddAttribute(23, "class", GetHighlightClassName());
        builder.AddAttribute(24, "style", "background-image:url('" + LocalHighlight.Thumbnail + "')");
        // Unpublished items put the caption inside a ModifyImageContainer div. Published ones show
        // the title directly, which is the same text the caption would hold.
        if (NotPublished)
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "ModifyImageContainer");
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", GetHighlightTextClassName());
            builder.AddContent(29, caption);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", GetHighlightTextClassName());
            builder.AddContent(32, LocalHighlight.Title);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// All three class helpers follow DoubleHighlight, so the container, video and text styles
    /// always change together.
    /// </summary>
    private string GetHighlightClassName()
    {
        return DoubleHighlight ? "PGHighLightDouble" : "PGHighLight";
    }

    private string GetHighlightVideoClassName()
    {
        return DoubleHighlight ? "PGHighLightVideoDouble" : "PGHighLightVideo";
    }

    private string GetHighlightTextClassName()
    {
        return DoubleHighlight ? "PGHighLightTextDouble" : "PGHighLightText";
    }
}
