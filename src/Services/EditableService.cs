using Elvavex.Common;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using Elvavex.Web.Models.Editable;
using Elvavex.Web.Services.Editable;
using Microsoft.AspNetCore.Components;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Elvavex.Web.Services
{
    /// <summary>
    /// Provides service to editable objects
    /// </summary>
    public partial class EditableService
    {
        private IServiceProvider serviceProvider;
        private KeyDependencyFactory<ICustomEditableControl, string> registeredControls;

        public EditableServiceOptions Options { get; private set; }

        public EditableService(IServiceProvider serviceProvider,
                            KeyDependencyFactory<ICustomEditableControl, string> registeredControls,
                            EditableServiceOptions options)
        {
            this.serviceProvider = serviceProvider;
            this.registeredControls = registeredControls;
            Options = options;
        }

        /// <summary>
        /// Returns the target itself when it already implements IEditable; otherwise resolves
        /// IEditable&lt;T&gt; for the target's runtime type, so a registration for a base type is
        /// not found for a derived instance. Returns null when nothing is registered.
        /// </summary>
        public virtual IEditable GetEditable(object target)
        {
            if (target == null)
                return null;
            else if (target is IEditable)
                return (IEditable)target;
            else
            {
                var targetType = target.GetType();
                var editableType = typeof(IEditable<>).MakeGenericType(targetType);
                return (IEditable)serviceProvider.GetService(editableType);
            }
        }

        /// <summary>
        /// Looks up a registered control by key; null is returned from here when the key is
        /// unknown, unlike the field overload which throws.
        /// </summary>
        public virtual ICustomEditableControl GetCustomControl(string controlType) => registeredControls.GetKeyService(controlType);

        /// <summary>
        /// Returns service for field with registered custom control. 
        /// </summary>
        public virtual ICustomEditableControl GetCustomControl(IEditable editable, EditableFieldInfo field, EditableContext editableContext)
        {
            // Only fields marked as Custom have a custom editor, so any other type is rejected
            // before any lookup.
            if (field.EditFieldType != EditFieldType.Custom)
                throw new Exception($"Field {field.Name} is not custom control type.");

            ICustomEditableControl service = null;
            // An explicit component type on the field wins over the registered key; a new
            // EditableControlService is created per call and keyed by the component type name.
            if (field.CustomEditType != null)
            {
                var serviceType = typeof(EditableControlService<>).MakeGenericType(field.CustomEditType);
                service = (ICustomEditableControl)Activator.CreateInstance(serviceType, field.CustomEditType.Name);
            }
            else
                service = registeredControls.GetKeyService(field.CustomEdit);

            // Covers a CustomEdit key with no registration; the message shows the key even if it
            // is null.
            if (service == null)
                throw new Exception($"Editor '{field.CustomEdit}' is not registered.");
            return service;
        }

        /// <summary>
        /// Render given custom control. <br />
        /// The field's CustomEditType is used first. If it is null, the registred key/value implementation is used.<br />
        /// If field is NOT custom type or there is no implementation, an exception is thrown.<br /> 
        /// </summary>
        public virtual RenderFragment RenderCustomControl(IEditable editable, EditableFieldInfo field, EditableContext editableContext, Func<ValueChangeEventArgs<object>, Task> onChange)
        {
            return GetCustomControl(editable, field, editableContext).Render(editable, field, editableContext, onChange);
        }

        /// <summary>
        /// Render editor for model property specified by lambda. If model does not fully match editable, use another overload
        /// </summary>
        /// <typeparam name="TModel">Type of model</typeparam>
        /// <param name="model">Editing model</param>
        /// <param name="property">Property of model to edit</param>
        /// <param name="editable">Editable associated with model</param>
        /// <param name="onChange">Event handler for change property value</param>
        /// <param name="afterChange">Optional parameterless delegate that is invoked after change value</param>
        /// <param name="context">EditableContext</param>
        public virtual RenderFragment RenderFieldEditorForModel<TModel>(TModel model, Expression<Func<TModel, object>> property, IEditable<TModel> editable, Func<ValueChangeEventArgs<object>, Task> onChange, Func<Task> afterChange = null, EditableContext context = null)
        {
            // Without a context, a new one is built around the model so the editable can compute
            // its fields for it.
            if (context == null) context = new EditableContext(model);

            // The full dotted property path is matched against field names, so nested properties
            // must be declared in the editable under the same path.
            var propName = ReflectionHelper.GetFullPropertyName(property);
            var fieldInfo = editable.GetFields(context).FirstOrDefault(it => it.Name == propName);
            if (fieldInfo == null) throw new Exception($"Cannot find editable field '{propName}' of '{typeof(TModel).Name}'");
            return RenderFieldEditor(fieldInfo, editable, context, onChange, afterChange);
        }

        public RenderFragment Label(string key, string value, string siteName, string category = null, params object[] formatParameters)
        {
            // With no key given, the key is derived from the default text, so the same text always
            // maps to the same label; value must not be null here.
            if (key == null)
                key = value.Trim().FormatAsClassname();

            // The label is looked up, or created with the default text when absent, before
            // rendering, so first use stores it.
            Sites.Label lbl = new Sites.Label(new Sites.Site(siteName), category, key, value).AsActualOrCreate();
            var service = registeredControls.GetKeyService("Label");
            if (service == null)
                throw new Exception($"Editor 'Label' is not registered.");
            // Formatting parameters are set on the registered editor just before rendering; its
            // Render takes them at once, so each label keeps its own.
            if (service is ILabelEditor l)
                l.FormatingParameters = formatParameters;

            return service.Render(null, null, new EditableContext(lbl), null);
        }

        public RenderFragment RawLabel(string key, string value, string siteName, string category = null, bool saveDefault = false, params object[] formatParameters)
        {
            if (key == null)
                key = value.Trim().FormatAsClassname();

            return new RenderFragment(b =>
            {
                // The HTML comment marks key and category in the output so the label can be
                // located in the page source.
                b.AddMarkupContent(0, $"<!-- Label: '{key}' Category: '{category}'  -->");
                b.AddMarkupContent(1, LabelValue(key, value, siteName, category, saveDefault).FormatWith(formatParameters));
            });
        }

        /// <summary>
        /// Returns the stored text for the label, or the given default when no label exists and
        /// createIfNotExist is false.
        /// </summary>
        public string LabelValue(string key, string value, string siteName, string category = null, bool createIfNotExist = false)
        {
            Sites.Label res = new(new Sites.Site(siteName), category, key, value);
            res = createIfNotExist ? res.AsActualOrCreate() : res.AsActual();

            // If new site was created or is dummy, the label is saved into new site as localized.
            if (createIfNotExist && res != null && ((res.SiteName != siteName || !res.IsLocalized) || res.IsDummy))
            {
                // Records where the value came from; a dummy has no real origin, so it is left
                // null.
                res.OriginalSite = res.IsDummy ? null : res.SiteName;
                res.SiteName = siteName;
                res.IsLocalized = true;
                res.Save();
            }
            return res == null ? value : res.Value;
        }

        public virtual EditableControlRenderType GetCustomControlRenderType(IEditable editable, EditableFieldInfo field, EditableContext editableContext)
        {
            return GetCustomControl(editable, field, editableContext).GetRenderType(editable, field, editableContext);
        }

        /// <summary>
        /// Create new item of specified type from registered editable and save all.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="modalService"></param>
        /// <param name="onCreate">Delegate is invoked when item is created. Use it to set item values and invoke IEditable.OnCreateAsync</param>
        /// <param name="beforeSave">Delegate is invoked before item is saved. Use it to check or modify values before save or to invoke Ieditable.OnUpdating</param>
        /// <param name="afterSave">Delegate is invoked after item is saved. User it to invoke Ieditable.OnUpdated/param>
        public virtual Task CreateAndSaveAsync<T>(IModalService modalService, AdminPageContext pageContext = null, Func<T, T> onCreate = null, Func<T, Task> beforeSave = null, Func<T, Task> afterSave = null)
        {
            // The editable is resolved by the static type T, not by the runtime type of the item.
            var itemEditable = serviceProvider.GetService(typeof(IEditable<T>)) as IEditable<T>;
            if (itemEditable == null)
                throw new Exception($"Editable service for type '{typeof(T).Name}' is not registered.");

            // ForCreate lets the editable know CreateNew is building a fresh item for the given
            // module.
            T item = (T)itemEditable.CreateNew(new EditableContext() { ForCreate = true, ModuleKey = pageContext?.ModuleKey });
            if (onCreate != null) item = onCreate(item);

            // The context for the dialog wraps the item after onCreate, so values set there are
            // shown in the editor.
            var ctx = new EditableContext(item, pageContext?.ModuleKey, true);
            return this.CreateAsync<T>(itemEditable, ctx, modalService, async (u, b) =>
            {
                // The save delegate is also called on cancel with false; only a confirmed dialog
                // saves.
                if (b)
                {
                    if (beforeSave != null) await beforeSave(u);
                    await this.SaveAsync(itemEditable, ctx);
                    if (afterSave != null) await afterSave(u);
                }
            });
        }

        /// <summary>
        /// Creates dummy item and modal editor and then save.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="editable"></param>
        /// <param name="editableContext"></param>
        /// <param name="modalService"></param>
        /// <param name="save">Method to save modal dialog. If null, SaveAsync is used</param>
        public virtual async Task CreateAsync<T>(IEditable<T> editable, EditableContext editableContext, IModalService modalService, Func<T, bool, Task> save)
        {
            // A false result from OnCreateDummy cancels creation and no dialog is opened.
            if (await editable.CallEvent(EditableEventType.OnCreateDummy, editableContext, modalService))
            {
                await modalService.EditableAsync<T>(
                    $"Nový záznam", target: null, editableContext: editableContext, onCloseAsync: async (b, u) =>
                    {
                        if (b)
                        {
                            try
                            {
                                // BeforeSave can veto saving by returning false; AfterSave then is
                                // not raised either.
                                if (await editable.CallEvent(EditableEventType.BeforeSave, editableContext))
                                {
                                    if (save == null)
                                        await this.SaveAsync(editable, editableContext);
                                    else
                                        await save(u, b);
                                    await editable.CallEvent(EditableEventType.AfterSave, editableContext);
                                }
                            }
                            catch (Exception ex)
                            {
                                await modalService.ShowMessageAsync(MessageLevel.Error, "Nebylo možné přidat záznam: \n" + ex.Message);
                                // Returning false keeps the dialog open after a failed save so the
                                // input is not lost.
                                return false;
                            }
                        }
                        else if (save != null)
                            await save(u, b);
                        return true;
                    });
            }
        }

        /// <summary>
        /// Edit and save item of specified type. 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="modalService"></param>
        /// <param name="beforeSave">Delegate is invoked before item is saved. Use it to check or modify values before save or to invoke Ieditable.OnUpdating</param>
        /// <param name="afterSave">Delegate is invoked after item is saved. User it to invoke Ieditable.OnUpdated/param>
        public virtual Task EditAndSaveAsync<T>(IModalService modalService, T target, AdminPageContext pageContext = null, Func<T, Task> beforeSave = null, Func<T, Task> afterSave = null)
        {
            // Same resolution rule as for creation: a missing IEditable<T> for the static type
            // throws.
            var itemEditable = serviceProvider.GetService(typeof(IEditable<T>)) as IEditable<T>;
            if (itemEditable == null)
                throw new Exception($"Editable service for type '{typeof(T).Name}' is not registered.");

            var ctx = new EditableContext(target, pageContext?.ModuleKey, false);
            return this.EditAsync<T>(itemEditable, ctx, modalService, async (u) =>
            {
                if (beforeSave != null) await beforeSave(u);
                await this.SaveAsync(itemEditable, ctx);
                if (afterSave != null) await afterSave(u);
            });
        }

        /// <summary>
        /// Edit target of context and save it. 
        /// </summary>
        /// <typeparam name="T">Type of itarget if EditableContext</typeparam>
        /// <param name="editable">Editable that defines editable fields.</param>
        /// <param name="editableContext">Context with target and render description</param>
        /// <param name="modalService">Modal service to use</param>
        /// <param name="save">Async method to save item.</param>
        public virtual Task EditAsync<T>(IEditable editable, EditableContext editableContext, IModalService modalService, Func<T, Task> save)
        {
            // Unlike creation, errors are shown and true is still returned, so the dialog closes
            // even when saving failed.
            return modalService.EditableAsync<T>(
                $"Upravit záznam", target: null, editableContext: editableContext, onCloseAsync: async (b, u) =>
                {
                    if (b)
                    {
                        try
                        {
                            if (await editable.CallEvent(EditableEventType.BeforeSave, editableContext))
                            {
                                await save(u);
                                await editable.CallEvent(EditableEventType.AfterSave, editableContext);
                            }
                        }
                        catch (Exception ex)
                        {
                            await modalService.ShowExceptionAsync(ex);
                        }
                    }
                    return true;
                });
        }

        public virtual Task SaveAsync<T>(IEditable<T> itemEditable, EditableContext context)
        {
            // Content types are saved through ContentBase, SEO through its Seo record; other
            // targets must implement IPersistable, else saving throws. The work is synchronous and
            // a completed task is returned.
            if (typeof(T).IsAssignableTo(typeof(ContentBase)))
                (context.Target as ContentBase).Save();
            else if (context.Target is Models.Mvc.FrontSeo seo)
                Seo.Save(seo);
            else if (context.Target is IPersistable p)
                p.Save();
            else
                throw new Exception($"Cannot save item of type '{typeof(T).Name}' because it does not implemented.");
            return Task.CompletedTask;
        }
    }
}
