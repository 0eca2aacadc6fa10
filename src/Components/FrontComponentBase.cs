/*
 * Supplies the shared lifecycle and helpers of front Blazor components. SetParametersAsync
 * resolves the request context from the parameter, the shared FrontRequestInfoService state or
 * prerender-persisted state before the normal lifecycle runs, and sets StateLoaded from the
 * result. The site, page and admin properties read that context on each access, and the label
 * helpers pass the site's full name to EditableService. Subclasses hook prerender persistence
 * through getPrerenderCacheKey and saveDataInPrerender, and can suspend rendering with
 * withoutRender.
 */
using Elvavex.Helpers;
using Elvavex.Services.Files;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace Elvavex.Web.Components
{
	using Helpers;
	using Elvavex.Web.Models;
	using Persistency;
	using Sites;

	public abstract partial class FrontComponentBase : ComponentBase, IDisposable
	{
		public Site site { get => frontRequestInfoService.GetSite(RequestInfo); }
		public Page page { get => frontRequestInfoService.GetPage(RequestInfo); }

		public string rawUrl { get => frontRequestInfoService.GetRawUrl(RequestInfo); }

		/// <summary>
		/// RequestInfo may still be null; both checks then return false.
		/// </summary>
		public bool isAdmin { get => RequestInfo?.IsAdmin == true; }

		public bool isSysadmin { get => RequestInfo?.IsSysadmin == true; }


		[Parameter]
		public FrontRequestInfo RequestInfo { get; set; }

		[Inject]
		protected JavascriptService jsRuntime { get; set; }

		[Inject]
		protected HttpContextService contextService { get; set; }

		[Inject]
		protected IModalService modalService { get; set; }

		[Inject]
		protected FrontRequestInfoService frontRequestInfoService { get; set; }

		[Inject]
		protected NavigationManager navigationManager { get; set; }

		[Inject]
		protected NavigationService navigationService { get; set; }

		[Inject]
		protected IStateManager stateManager { get; set; }

		[Inject]
		protected ComponentContentService componentContentService { get; set; }

		[Inject]
		protected FrontHtmlService frontHtmlService { get; set; }

		[Inject]
		protected PersistentComponentState PrerenderState { get; set; }

		[Inject]
		protected EditableService editableService { get; set; }

		[Parameter]
		public string Classes { get; set; } = null!;

		[Parameter]
		public bool TranslateTitlesUsingLabel { get; set; } = false;

		protected string className { get; set; }

		protected string menuTitle { get; set; }
		protected bool StateLoaded { get; private set; }

		protected bool isEditing = false;
		protected bool editorInitialized = false;
		protected bool allowRender = true;

		protected PersistingComponentStateSubscription? prerenderPersistingSubscription = null;
		/// <summary>
		/// Derives the CSS name from the runtime type, e.g. DevProductList`1 becomes
		/// DevProductList, then ProductList, then -Product-List, and finally product-list.
		/// </summary>
		public FrontComponentBase()
		{
			string name = GetType().Name;
			if (name.Contains('`'))
				name = name.Split('`')[0];

			if (name.ToLower().StartsWith("dev"))
				name = name.Substring(3);

			name = Regex.Replace(name, "([A-Z])", "-$1");
			className = name.Trim('-').ToLower();
		}

		public override async Task SetParametersAsync(ParameterView parameters)
		{

			prerenderPersistingSubscription ??=
						PrerenderState.RegisterOnPersisting(persistDataInPrerender);

			// Parameters are assigned here and base later gets an empty view, so RequestInfo is
			// resolved before OnInitialized and OnParametersSet run and is not overwritten.
			parameters.SetParameterProperties(this);

			try
			{
				// A RequestInfo passed in is pushed into the service when it has no state yet.
				if (RequestInfo != null && !frontRequestInfoService.StateLoaded)
				{
					frontRequestInfoService.ForceState(RequestInfo);
				}
				// Otherwise the service is awaited up to its default wait time, and failing that
				// the value persisted under FrontRequestInfo.InfoKey is taken.
				RequestInfo = RequestInfo ?? await frontRequestInfoService.GetStateAsync(FrontRequestInfoService.DefaultLoadWaitTime, true);

				if (RequestInfo == null
					&& PrerenderState.TryTakeFromJson<FrontRequestInfo>(FrontRequestInfo.InfoKey, out var info))
				{
					RequestInfo = info;
				}
			}
			catch (Exception e)
			{
				// Failures are logged and swallowed; StateLoaded then stays false and
				// RenderContent shows the loading markup.
				LogHelper.LogException<FrontComponentBase>(e, $"Error get frontrequestinfo in {GetType().Name}.SetParametersAsync(), responseStarted: {contextService.ResponseStarted}");
			}

			StateLoaded = RequestInfo != null;
			await base.SetParametersAsync(ParameterView.Empty);
		}
		protected virtual Task saveDataInPrerender(string key) => Task.CompletedTask;
		protected virtual string getPrerenderCacheKey() { return null; }
		/// <summary>
		/// Runs when prerender state is persisted; without a key from getPrerenderCacheKey nothing
		/// is saved.
		/// </summary>
		protected virtual async Task persistDataInPrerender()
		{
			var key = getPrerenderCacheKey();
			if (!string.IsNullOrEmpty(key))
			{
				try
				{
					// Awaited, so the state is persisted before the callback completes and an
					// exception of the save is caught here.
					await saveDataInPrerender(key);
				}
				catch (Exception e)
				{
					LogHelper.LogException<FrontComponentBase>(e);
				}
			}
		}
		protected virtual async Task afterComponentRender()
		{
			await jsRuntime.AfterComponentRender(GetType().Name);
		}

		/// <summary>
		/// Runs after every render, not only the first, so the script hook gets the type name each
		/// time.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			await base.OnAfterRenderAsync(firstRender);
			await afterComponentRender();
		}

		protected override bool ShouldRender()
		{
			return allowRender && base.ShouldRender();
		}

		protected RenderBlocking withoutRender() => new RenderBlocking(this);

		protected Task reloadPage() => jsRuntime.ReloadPage();
		

		/// <summary>
		/// E.g. className product-list, an admin not editing and Classes "wide" give
		/// "dev-product-list editable-by-admin  wide"; empty parts leave extra spaces.
		/// </summary>
		public virtual string GetEditClasses()
		{


			var adminClass = isAdmin ? "editable-by-admin" : "";
			var edittingClass = isEditing ? "dev-editting" : "";

			return $"dev-{className} {adminClass} {edittingClass} {Classes}";
		}

		protected virtual async Task editPersistable<E>(E item, string title, bool stateChange)
			where E : IPersistable
		{
			// With no service registered for E, an error modal is shown and nothing is edited.
			var persistableService = Environment.GetService<IPersistableService<E>>(null, false);

			if (persistableService == null)
			{
				await modalService.ShowMessageAsync(MessageLevel.Error, $"Cannot find persistableService for {typeof(E)}");
				return;
			}
			await modalService.EditableAsync<E>(title, null, new EditableContext(item), async (b, t) =>
			{

				// Saves only when the modal reports true and returns an item; the callback always
				// returns true.
				if (b)
				{
					if (t != null)
						persistableService.Save(t);
					if (stateChange)
						await InvokeAsync(StateHasChanged);
				}

				return true;

			});
		}


		/// <summary>
		/// If the template type registered under the name implements TImplementation, the model is
		/// rendered through that component, which gets this component and an OnRender callback;
		/// OnRender falls back to defaultRender when templateImplementation returns null.
		/// </summary>
		public virtual RenderFragment<TModel> CustomRender<TModel, TImplementation>(string component, Func<FrontComponentBase, TImplementation, RenderFragment<TModel>> templateImplementation, RenderFragment<TModel> defaultRender)
		{



			Type contentType = componentContentService.GetComponentTemplateType(component);

			if (contentType != null && contentType.IsAssignableTo(typeof(TImplementation)))
			{

				return (m) => new RenderFragment(b =>
				{

					b.OpenComponent(1, contentType);

					b.AddAttribute(2, "OwnerComponent", this);

					b.AddAttribute(3, "OnRender", (IDevComponentTemplate impl) => ((templateImplementation(this, (TImplementation)impl)) ?? defaultRender)(m));

					b.CloseComponent();
				});


			}
			else return defaultRender;

		}


		public RenderFragment Label(string key, string value, string category = null)
		{
			return isAdmin
				? editableService.Label(key, value, site.FullName, category)
				: editableService.RawLabel(key, value, site.FullName, category);

		}
		public RenderFragment LabelWithFormat(string key, string value, string category = null, params object[] formatParameters)
		{
			// Without a key, the trimmed default text formatted as a class name becomes the key.
			if (key == null)
				key = StringHelper.FormatAsClassname(value.Trim());
			return isAdmin
				? editableService.Label(key, value, site.FullName, category, formatParameters)
				: editableService.RawLabel(key, value, site.FullName, category, false, formatParameters);

		}

		public RenderFragment RawLabel(string key, string value, string category = null, bool saveDefault = false)
		{
			if (key == null)
				key = StringHelper.FormatAsClassname(value.Trim());

			return editableService.RawLabel(key, value, site.FullName, category, saveDefault);
		}
		public RenderFragment RawLabelWithFormat(string key, string value, string category = null, bool saveDefault = false, params object[] formatParams)
		{
			var markup = editableService.LabelValue(key, value, site.FullName, category, saveDefault);
			markup = StringHelper.FormatWith(markup, formatParams);
			return (b) =>
			{
				b.AddMarkupContent(0, $"<!-- Label: '{key}' Category: '{category}'  -->");
				b.AddMarkupContent(1, markup);

			};

		}
		public MarkupString RawLabelString(string value, string category, bool saveDefault = false)
		{

			// The key comes from the untrimmed value here, unlike the helpers above that trim
			// first.
			var s = editableService.LabelValue(StringHelper.FormatAsClassname(value), value, site.FullName, category, saveDefault);


			return (MarkupString)s;
		}
		public MarkupString RawLabelKeyStringWithFormat(string key, string value, string category, bool saveDefault, params object[] formatParams)
		{

			var s = editableService.LabelValue(key, value, site.FullName, category, saveDefault).ToString();
			s = StringHelper.FormatWith(s, formatParams);
			return (MarkupString)s;
		}

		protected string rawLabelString(string value)
			=> rawLabelString(StringHelper.FormatAsClassname(value), value);

		protected string rawLabelString(string key, string value)
		{
			return editableService.LabelValue(key, value, site.FullName, "front", true);
		}

		protected virtual Task editConfig()
		{
			return Task.CompletedTask;
		}

		public virtual void Dispose()
		{
			if (prerenderPersistingSubscription.HasValue)
				prerenderPersistingSubscription.Value.Dispose();

		}
	}
}
