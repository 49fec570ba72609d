/*
 * Shows pop-ups requested through ModalService in a modal Telerik window, one at a time. Each new
 * pop-up goes to the front of a list, and the front one is drawn. Earlier pop-ups reappear once it
 * is removed. OK and Cancel run the pop-up's callbacks before removing it, and a Cancel button
 * appears only when a cancel callback exists. The list is created on the first show, and nothing
 * renders before then.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using PelroNia.Client.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telerik.Blazor.Components;

namespace PelroNia.Client.Components;

[Authorize]
public class PopUpComponent : ComponentBase
{
    public List<PopUpData> PopUpData { get; private set; }

    [Inject]
    public ModalService ModalService { get; set; }

    protected override Task OnInitializedAsync()
    {
        // Shows and hides raised by the service after initialisation change the list, and each
        // handler re-renders the component.
        ModalService.OnShow += ModalService_OnShow;
        ModalService.OnHide += ModalService_OnHide;
        return base.OnInitializedAsync();
    }

    private void ModalService_OnHide(object sender, EventArgs e)
    {
        Hide();
    }

    /// <summary>
    /// Index 0 holds the newest pop-up because shows insert there. The value is null before the
    /// first show or once the list is empty.
    /// </summary>
    public PopUpData TopPopUp => PopUpData?.FirstOrDefault();

    private void Hide(PopUpData popUp = null)
    {
        // Drops the given pop-up; the hide event drops the top one.
        PopUpData.Remove(popUp ?? TopPopUp);
        StateHasChanged();
    }

    private void ModalService_OnShow(object sender, PopUpData e)
    {
        if (PopUpData == null)
            PopUpData = new List<PopUpData>();

        PopUpData.Insert(0, e);//in modo da vedere la più recente
        StateHasChanged();
    }

    /// <summary>
    /// The callback runs before the pop-up is removed, so it still sees itself as TopPopUp; a
    /// pop-up it shows stays, and the answered one is removed.
    /// </summary>
    public async Task OnOK()
    {
        var popUp = TopPopUp;
        popUp.OnOK?.Invoke();
        Hide(popUp);
    }
    public async Task OnCancel()
    {
        // Cancel follows the same order as OK: capture the top pop-up, run its callback, then
        // remove that pop-up.
        var popUp = TopPopUp;
        popUp.OnCancel?.Invoke();
        Hide(popUp);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (TopPopUp == null)
            return;

        builder.OpenComponent<TelerikWindow>(0);
        // The window is always visible and modal while a pop-up exists. Removing the last one
        // makes the early return above drop the whole window.
        builder.AddAttribute(1, "Class", "PGPopUp" + (TopPopUp.ImportantPopup ? " ImportantPopup" : ""));
        builder.AddAttribute(2, "Width", "90%");
        builder.AddAttribute(3, "Height", "60%");
        builder.AddAttribute(4, "Centered", true);
        builder.AddAttribute(5, "Visible", true);
        builder.AddAttribute(6, "Modal", true);
        // An empty title fragment leaves the header without text, and its only action is Close.
        builder.AddAttribute(7, "WindowTitle", new RenderFragment(titleBuilder => { }));
        builder.AddAttribute(8, "WindowActions", new RenderFragment(actionsBuilder =>
        {
            actionsBuilder.OpenComponent<WindowAction>(0);
            actionsBuilder.AddAttribute(1, "Name", "Close");
            actionsBuilder.CloseComponent();
        }));
        builder.AddAttribute(9, "WindowContent", new RenderFragment(RenderContent));
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        if (TopPopUp == null)
            return;

        builder.OpenElement(0, "strong");
        builder.AddContent(1, TopPopUp.Title);
        builder.CloseElement();
        builder.AddMarkupContent(2, " ");
        builder.OpenElement(3, "p");
        builder.AddContent(4, TopPopUp.Text);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "PGWindowFooter");
        // An OnCancel callback decides between an OK and Cancel pair and a lone OK button. A null
        // or empty label falls back to OK or Cancel.
        if (TopPopUp.OnCancel != null)
        {
            RenderButton(builder, 7, OnOK, string.IsNullOrEmpty(TopPopUp.OnOkText) ? "OK" : TopPopUp.OnOkText);
            builder.AddMarkupContent(8, " ");
            RenderButton(builder, 9, OnCancel, string.IsNullOrEmpty(TopPopUp.OnCancelText) ? "Cancel" : TopPopUp.OnCancelText);
        }
        else
        {
            RenderButton(builder, 10, OnOK, string.IsNullOrEmpty(TopPopUp.OnOkText) ? "OK" : TopPopUp.OnOkText);
        }
        builder.CloseElement();
    }

    private void RenderButton(RenderTreeBuilder builder, int sequence, Func<Task> onClick, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<TelerikButton>(0);
        // Using this component as the callback receiver makes the framework re-render it after the
        // click handler finishes.
        builder.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(2, "ChildContent", new RenderFragment(contentBuilder => contentBuilder.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
