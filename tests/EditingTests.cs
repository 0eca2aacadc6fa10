/*
 * Tests of editing through the modal editor. EditableService opens an edit or create dialog for an
 * item through IModalService, and the dialog renders in the ModalHost that each test renders
 * first. Typing into the inputs and pressing the dialog's buttons runs validation, the editable's
 * events and the save. The results are then read back from storage (RepositoryDbContext, AsActual,
 * Seo.Get, the page JSON) instead of from the rendered markup. LanguageNameEditable is a one-field
 * editable whose BeforeSave veto shows how a cancelled event keeps data unsaved.
 */
using Bunit;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.Components;
using Elvavex.Web.Config;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Mvc;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Page = Elvavex.Web.Models.Page;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// Content editing in the modal editor (ModalHost), with the services the example registers.
    /// </summary>
    [Collection("host")]
    public class EditingTests : ExampleBunitBase
    {
        /// <summary>
        /// Every dialog opened through the modal service renders inside this host, so the tests
        /// look for inputs and buttons in it.
        /// </summary>
        private readonly IRenderedComponent<ModalHost> modal;

        public EditingTests(ExampleHost host) : base(host)
        {
            modal = bunit.Render<ModalHost>();
        }

        /// <summary>
        /// Both services are resolved on each access from bunit's provider, the same one the
        /// rendered components use.
        /// </summary>
        private EditableService editables => bunit.Services.GetRequiredService<EditableService>();

        private IModalService modalService => bunit.Services.GetRequiredService<IModalService>();

        /// <summary>
        /// Last is used because when a dialog opens over another, both can have a button with that
        /// title, and the later one in the markup is the one wanted.
        /// </summary>
        private void press(string title) => modal.FindAll("button").Last(b => b.TextContent == title).Click();

        /// <summary>
        /// A new context reads the stored row, so the check does not depend on the instance the
        /// test edited.
        /// </summary>
        private static Language storedLanguage(string code)
        {
            using var ctx = RepositoryDbContext.Create("base");
            return ctx.GetByUUID<Language>(code);
        }

        [Fact]
        public async Task EditAndSave_LanguageInModal_SavesTheChangedField()
        {
            var lang = new Language { UUID = "de", LanguageName = "German" };
            lang.Save();

            // InvokeAsync runs the call on the renderer's dispatcher, where the dialog's component
            // code expects to run.
            await modal.InvokeAsync(() => editables.EditAndSaveAsync(modalService, lang));
            modal.Find("input[name=LanguageName]").Change("Deutsch");
            press("Potvrdit");

            Assert.Empty(modal.FindAll(".modal-window"));
            Assert.Equal("Deutsch", storedLanguage("de").LanguageName);
        }

        [Fact]
        public async Task CreateAndSave_PageInModal_StoresThePage_AndAnEmptyNameIsRefused()
        {
            // onCreate fills in the new page's site before the dialog shows it.
            await modal.InvokeAsync(() => editables.CreateAndSaveAsync<Page>(modalService, onCreate: p => { p.SiteName = "base"; return p; }));
            modal.Find("input[name=PageTitle]").Change("Kontakt");
            // The first confirm has a title but no UUID, so validation refuses it and shows the
            // error in a separate window.
            press("Potvrdit");

            Assert.Contains("Název stránky musí být zadán", modal.Find(".modal-error").TextContent);
            // Closing the error window leaves the edit dialog open with what was typed, so adding
            // the UUID and confirming again saves.
            press("Zavřít");
            modal.Find("input[name=UUID]").Change("kontakt");
            press("Potvrdit");

            Assert.Empty(modal.FindAll(".modal-window"));
            // The stored page is found under the UUID typed, "kontakt".
            Assert.Equal("Kontakt", new Page(new Site("base"), "kontakt").AsActual().PageTitle);
        }

        [Fact]
        public async Task Label_AdminEditsItInPlace_AndVisitorsSeeTheNewText()
        {
            // Label returns a render fragment that shows the stored value, or the default "Ahoj"
            // when none is stored.
            var label = bunit.Render(editables.Label("greeting", "Ahoj", "base", "front"));
            Assert.Equal("Ahoj", label.Find(".editable-label").TextContent);

            // Clicking the label opens a modal dialog with the label's Value field.
            label.Find(".editable-label").Click();
            modal.Find("input[name=Value]").Change("Dobrý den");
            press("Potvrdit");

            Assert.Equal("Dobrý den", label.Find(".editable-label").TextContent);
            // LabelValue reads the same stored value, as visitors would see it.
            Assert.Equal("Dobrý den", editables.LabelValue("greeting", "Ahoj", "base", "front"));
            // The same label through FrontHtmlService's custom control, which gets it as its parameters.
            var stored = new Label(new Site("base"), "front", "greeting", "Ahoj").AsActual();
            // The custom control named "Label" gets the stored label as its parameters and shows
            // the same edited text.
            var control = bunit.Render(bunit.Services.GetRequiredService<FrontHtmlService>().CustomControl("Label", stored));
            Assert.Equal("Dobrý den", control.Find(".editable-label").TextContent);
        }

        [Fact]
        public async Task CreateSite_WithATakenNameIsRefused()
        {
            var parent = new Site("base").AsActual();

            // The parent is set to the actual "base" site, and the name typed is "en", a site that
            // already exists under it.
            await modal.InvokeAsync(() => editables.CreateAndSaveAsync<Site>(modalService, onCreate: s => { s.Parent = parent; return s; }));
            modal.Find("input[name=Name]").Change("en");
            press("Potvrdit");

            Assert.Contains("Site name must be unique.", modal.Find(".modal-error").TextContent);
        }

        [Fact]
        public async Task EditAndSave_PageSeo_StoresItsSeoRecord()
        {
            var page = new Page(new Site("base"), "about").AsActual();

            await modal.InvokeAsync(() => editables.EditAndSaveAsync(modalService, new FrontSeo { SetterModel = page }));
            // The quotes are needed because the input name contains a dot, which CSS would
            // otherwise read as a class selector.
            modal.Find("input[name='SeoContent.Title']").Change("O nás");
            press("Potvrdit");

            Assert.Empty(modal.FindAll(".modal-window"));
            // The SEO record is stored for the page set as SetterModel and is read back through
            // Seo.Get.
            Assert.Equal("O nás", Seo.Get(page, null).Title);
        }

        [Fact]
        public async Task CreatePageBlock_OffersTheTemplateViewTypeWithItsParameter()
        {
            DynamicPageItem created = null;
            var editable = bunit.Services.GetRequiredService<IEditable<DynamicPageItem>>();

            // The callback gets the item and whether the dialog was confirmed, and keeps the item
            // only on confirm.
            await modal.InvokeAsync(() => editables.CreateAsync<DynamicPageItem>(editable, new EditableContext(new DynamicPageItem(), null, true), modalService,
                (item, ok) => { created = ok ? item : null; return Task.CompletedTask; }));
            // Choosing TemplateView adds its parameter as an input named Par_ViewName, whose value
            // ends up under the key ViewName in Parameters.
            modal.Find("select[name=TypeName]").Change("TemplateView");
            modal.Find("input[name=Par_ViewName]").Change("Welcome");
            press("Potvrdit");

            Assert.Equal("TemplateView", created.TypeName);
            Assert.Equal("Welcome", created.Parameters["ViewName"]?.ToString());
        }

        [Fact]
        public void PageBlockEditor_AddsABlockInTheEmptySlot_AndMovesItUp()
        {
            // The page is created with no UUID; it is stored under Pages/bloky, the folder the
            // JSON file is read from below.
            var page = bunit.Services.GetRequiredService<IPageManager>().CreateNewPage(new Page(new Site("base"), null, null) { PageTitle = "Bloky", PageType = PageType.Dynamic });
            page.DynamicItems.Add(new DynamicPageItem { UUID = "first", TypeName = "TemplateView" });
            // A fresh editor component is rendered for each item, over the same page instance
            // whose DynamicItems it changes.
            IRenderedComponent<DynamicPageEditorComponent> editor(DynamicPageItem item) => bunit.Render<DynamicPageEditorComponent>(p => p
                .Add(it => it.Page, page).Add(it => it.PageItem, item).Add(it => it.ItemService, new Services.DynamicPage.EmptyItemService()));

            // The editor of the empty item offers the button that adds a new block in that slot.
            editor(DynamicPageItem.EmptyItem).Find("button").Click();
            modal.Find("select[name=TypeName]").Change("TemplateView");
            modal.Find("input[name=Par_ViewName]").Change("Welcome");
            press("Potvrdit");
            // The block added last is the one created in the dialog.
            var added = page.DynamicItems.Last();
            // Moving it up puts it before "first", as the stored order shows.
            editor(added).FindAll("button").Single(b => b.TextContent == "Nahoru").Click();

            // Read from the JSON file on disk, so the check covers the saved order and the
            // parameters, not only the instance in memory.
            var stored = System.Text.Json.JsonSerializer.Deserialize<Page>(File.ReadAllText(Path.Combine(host.CmsData, "Sites/base/Pages/bloky/page.json")));
            Assert.Equal(new[] { added.UUID, "first" }, stored.DynamicItems.OrderBy(it => it.Order).Select(it => it.UUID));
            Assert.Equal("Welcome", stored.DynamicItems.First(it => it.UUID == added.UUID).Parameters["ViewName"].ToString());
        }

        [Fact]
        public async Task MailConfigEditor_LooksUpTheSitesAndTheTemplatesOfItsSite()
        {
            await modal.InvokeAsync(() => editables.CreateAndSaveAsync<MailConfig>(modalService, onCreate: m => { m.SiteName = "base"; return m; }));

            // The site select lists the sites and the mail view select lists the templates of the
            // site set in onCreate.
            Assert.Contains("base", modal.FindAll("select[name=SiteName] option").Select(o => o.TextContent));
            Assert.Contains("Welcome", modal.FindAll("select[name=MailViewName] option").Select(o => o.TextContent));
        }

        [Fact]
        public async Task BeforeSaveVeto_KeepsTheItemUnsaved()
        {
            var lang = new Language { UUID = "it", LanguageName = "Italian" };
            lang.Save();
            var editable = new LanguageNameEditable { VetoSave = true };

            // EditAsync saves only through the callback, which saves with the same vetoing
            // editable, so its BeforeSave event can cancel the save.
            await modal.InvokeAsync(() => editables.EditAsync<Language>(editable, new EditableContext(lang), modalService, l => editables.SaveAsync(editable, new EditableContext(l))));
            modal.Find("input[name=LanguageName]").Change("Italiano");
            press("Potvrdit");

            // The dialog still closes on confirm, while the stored name stays unchanged.
            Assert.Empty(modal.FindAll(".modal-window"));
            Assert.Equal("Italian", storedLanguage("it").LanguageName);
        }

        [Fact]
        public async Task DescendantEditable_PassesEventsToTheWrappedEditable()
        {
            // The descendant editable for Language passes events on to the vetoing editable it
            // wraps.
            var descendant = new LanguageNameEditable { VetoSave = true }.CreateDescendantEditable(typeof(Language));

            // CallEvent returns false when a handler has set Cancel.
            Assert.False(await descendant.CallEvent(EditableEventType.BeforeSave, new EditableContext(new Language())));
        }

        [Fact]
        public void ContentField_OfATargetThatIsNoContent_ReadsItsValue()
        {
            var page = new Page(new Site("base"), "about").AsActual();
            // The field's target is a Page, which is not a content item, and the component still
            // reads the value through the field's expression.
            var field = bunit.Render<EditableContentComponentBase>(p => p
                .Add(it => it.RequestInfo, new FrontRequestInfo { SiteName = "base", PageName = "about" })
                .Add(it => it.Field, EditableHelper.CreateField<Page>(it => it.PageTitle))
                .Add(it => it.EditableContext, new EditableContext(page)));

            Assert.Equal(page.PageTitle, field.Instance.DefaultValue);
        }

        [Fact]
        public void EmailAndMetaText_TakeALongTopLevelDomainAndSkipALineWithoutEquals()
        {
            // A top-level domain longer than the usual two or three letters still validates.
            Assert.True(EmailValidation.ValidateEmail("jana@example.museum"));

            // Meta text is read one line at a time as key=value pairs; the "plain text" line has
            // no equals sign and is skipped.
            var seo = FrontSeo.Create(new Seo { Meta = "robots=noindex\nplain text" }, null);
            Assert.Equal(new[] { "robots" }, seo.GetMetaTags().Select(it => it.Key));
        }

        [Fact]
        public async Task EditAndSave_TypeWithoutEditable_Throws()
        {
            // Theme has no registered editable, so EditAndSaveAsync throws before opening any
            // dialog.
            var ex = await Assert.ThrowsAsync<Exception>(() => editables.EditAndSaveAsync(modalService, new Theme()));
            Assert.Equal("Editable service for type 'Theme' is not registered.", ex.Message);
        }

        [Fact]
        public async Task FailedCreate_ShowsTheErrorAndKeepsTheDialogOpen()
        {
            var editable = new LanguageNameEditable();
            // The callback throws only on a confirmed create, which is the failure the dialog has
            // to show.
            await modal.InvokeAsync(() => editables.CreateAsync<Language>(editable, new EditableContext(new Language(), null, true), modalService,
                (l, ok) => ok ? throw new Exception("disk full") : Task.CompletedTask));
            modal.Find("input[name=LanguageName]").Change("Polish");
            press("Potvrdit");

            // The error appears in its own window over the create dialog.
            Assert.Contains("Nebylo možné přidat záznam", modal.Find(".modal-error").TextContent);
            press("Zavřít");
            // After the error is closed, the create dialog is still open and keeps the typed
            // value.
            Assert.Equal("Polish", modal.Find("input[name=LanguageName]").GetAttribute("value"));
        }

        /// <summary>
        /// An editable of the language name whose BeforeSave handler can veto saving.
        /// </summary>
        private class LanguageNameEditable : EditableBase<Language>
        {
            /// <summary>
            /// When true, every BeforeSave event is cancelled.
            /// </summary>
            public bool VetoSave { get; set; }

            public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
            {
                // Only LanguageName is offered, so the dialog has a single input.
                yield return Field(it => it.LanguageName);
            }

            public override Task OnEvent(EditableEventArgs e)
            {
                // Cancel is set on every event and is true only for BeforeSave with VetoSave on,
                // so other events go ahead.
                e.Cancel = VetoSave && e.EventType == EditableEventType.BeforeSave;
                return Task.CompletedTask;
            }
        }
    }
}
