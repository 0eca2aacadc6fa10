/*
 * Metadata used by the admin editors. EditableFieldInfo describes one field and reads or writes
 * its value on a target in three ways: through user hooks, a stored lambda expression, or
 * reflection by property name, in that order of preference. ValidationBase wraps a synchronous or
 * asynchronous predicate with messages, and EmailValidation adds a regex check. EditableOptions
 * holds grid and form settings, and EditFieldTypeExtensions maps editor kinds to the CLR type
 * their values take.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Elvavex.Helpers;
using Elvavex.Contents;
using Elvavex.Web.Models.Admin;
using Elvavex.Web.Models.Mvc;
using Microsoft.AspNetCore.Http;

namespace Elvavex.Web.Models
{
    /// <summary>
    /// Wraps any single value as an IControlParam, for example to pass it through CustomEditParam.
    /// </summary>
    public class ControlParam<T> : IControlParam
    {
        public T Param { get; set; }

        public ControlParam(T param)
        {
            Param = param;
        }
    }

    /// <summary>
    /// Defaults for numeric editing: Czech culture, a comma separator and 4 decimal places.
    /// </summary>
    public class FloatEditOptions : IControlParam
    {
        public string Culture { get; set; } = "cs-CZ";
        public string DecimalsSeparator { get; set; } = ",";
        public int Decimals { get; set; } = 4;
    }


    public static class EditFieldTypeExtensions
    {
        /// <summary>
        /// Date, Time and DateTime map to DateTime, Float maps to decimal, and CheckBox maps to
        /// bool. Every other kind, including the default TextBox, maps to string.
        /// </summary>
        public static Type GetTargetType(this EditFieldType type)
        {
            switch (type)
            {
                case EditFieldType.Date:
                case EditFieldType.Time:
                case EditFieldType.DateTime:
                    return typeof(DateTime);
                case EditFieldType.Float:
                    return typeof(decimal);
                case EditFieldType.CheckBox:
                    return typeof(bool);
                default:
                    return typeof(string);
            }
        }
    }

    public class EditableFieldInfo
    {
        Expression propertyExpression;

        public bool AllowSort { get; set; } = false;
        public bool AllowFilter { get; set; } = false;

        public Expression PropertyExpression
        {
            get
            {
                if (propertyExpression != null)
                    return propertyExpression;

                return null;
            }
            set
            {
                propertyExpression = value;
            }
        }

        public string Name { get; set; }
        public string Title { get; set; }
        public string Group { get; set; }
        public string Description { get; set; }
        public GridFieldType GridFieldType { get; set; } = GridFieldType.None;
        public object DisplayTemplate { get; set; }
        public EditFieldType EditFieldType { get; set; } = EditFieldType.TextBox;
        public bool Readonly { get; set; } = false;
        public int GridPosition { get; set; } = 0;
        public object GridTemplate { get; set; } = null;
        public ListSortDirection? DefaultSort { get; set; } = null;
        public List<IValidation> Validations { get; set; } = new List<IValidation>();
        public bool AllowNull { get; set; } = true;



        /// <summary>
        /// Název custom komponenty (pro edit)
        /// </summary>
        public string CustomEdit { get; set; }

        /// <summary>
        /// Typ custom komponenty (pro edit), pokud je definován, tak se použije jeho jméno, pokud ne, tak se použije jeho FullName namespace.classname
        /// </summary>
        public Type CustomEditType { get; set; }

        /// <summary>
        /// Parametry pro custom komponentu
        /// </summary>
        public IControlParam CustomEditParam { get; set; }

        /// <summary>
        /// Pro EditFieldType.Select - metoda, která vrací položky select boxu
        /// </summary>
        public Func<object, EditableFieldInfo, string, IEnumerable<FieldSelectItem>> GetSelectItems { get; set; }

        /// <summary>
        /// OnGetValue and OnSetValue fully replace the default access when they are set.
        /// OnFormatValue is applied only in GetValue&lt;T&gt;, and only on its fallback path, with
        /// a null context.
        /// </summary>
        public Func<EditableFieldInfo, object, object> OnGetValue { get; set; } = null;
        public Action<EditableFieldInfo, object, object> OnSetValue { get; set; } = null;
        public Func<EditableFieldInfo, EditableContext, object, object, object> OnFormatValue { get; set; } = null;

        public Dictionary<string, Func<EditableFieldInfo, object, Task>> Buttons { get; set; } = null;

        public bool DynamicEditable { get; set; }

        /// <summary>
        /// A set OnSetValue hook always wins, even when the target is null. Otherwise a null target
        /// or an empty Name makes the call do nothing, even if an expression is stored. A stored
        /// LambdaExpression is then preferred over setting the property by Name through reflection.
        /// </summary>
        public virtual void SetValue(object target, object value)
        {
            if (OnSetValue != null)
            {
                OnSetValue(this, target, value);
                return;
            }

            if (target == null || string.IsNullOrEmpty(Name)) return;

            if (propertyExpression != null && propertyExpression is LambdaExpression)
            {

                ReflectionHelper.SetPropertyValueForExpression((LambdaExpression)propertyExpression, target, value);
            }
            else
                ReflectionHelper.SetPropertyValue(target, Name, value);
        }

        /// <summary>
        /// Mirrors SetValue: the hook comes first, then null for a null target or empty Name. A
        /// lambda is bound to the target by InvokeMemberExpression and compiled on every call.
        /// Otherwise the property named by Name is read through reflection.
        /// </summary>
        public virtual object GetValue(object target)
        {
            if (OnGetValue != null)
                return OnGetValue(this, target);

            if (target == null || string.IsNullOrEmpty(Name)) return null;

            if (propertyExpression != null && propertyExpression is LambdaExpression)
                return ReflectionHelper.InvokeMemberExpression((LambdaExpression)propertyExpression, target).Compile()();
            else
                return ReflectionHelper.GetPropertyValue<object>(target, Name);
        }

        /// <summary>
        /// The lambda path is taken directly only when the target is non-null and assignable to the
        /// lambda's parameter type. Its result is converted with ChangeType, and both OnFormatValue
        /// and nullValue are skipped. Otherwise GetValue is used, so hooks apply, then
        /// OnFormatValue. Example: if GetValue yields null and nullValue is 0 for T int, the call
        /// returns 0 without conversion.
        /// </summary>
        public virtual T GetValue<T>(object target, T nullValue =  default)
        {

            if (propertyExpression != null && propertyExpression is LambdaExpression)
            {
                var ex = (LambdaExpression)propertyExpression;
                if (target != null && target.GetType().IsAssignableTo(ex.Parameters[0].Type))
                {

                    var expression = ReflectionHelper.InvokeMemberExpression((LambdaExpression)propertyExpression, target);
                    return ReflectionHelper.ChangeType<T, object>(expression.Compile()());
                }
            }


            var val = GetValue(target);
            if (OnFormatValue != null)
                val = OnFormatValue(this, null, target, val);

            return val == null ? nullValue : ReflectionHelper.ChangeType<T, object>(val);
        }

        /// <summary>
        /// With no stored expression, this looks up a public property named Name on TClass and
        /// builds an accessor for it, or returns null if there is none. A stored expression is cast
        /// directly, which throws InvalidCastException unless it is exactly an
        /// Expression&lt;Func&lt;TClass, object&gt;&gt;; an Expression&lt;Func&lt;TClass,
        /// string&gt;&gt;, for example, fails.
        /// </summary>
        public virtual Expression<Func<TClass, object>> GetProperty<TClass>()
        {
            if (propertyExpression == null)
            {
                var prop = typeof(TClass).GetProperty(Name);
                if (prop != null)
                    return ExpressionsHelper.GetPropertyExpression<TClass>(prop);

                return null;
            }
            return (Expression<Func<TClass, object>>)propertyExpression;
        }


        /// <summary>
        /// A string template is formatted against the item by StringHelper, a Func&lt;T, string&gt;
        /// is invoked, and a LambdaExpression goes through StringHelper. The Func check comes
        /// before the expression check. A null template gives null, and any other type throws
        /// NotImplementedException.
        /// </summary>
        public virtual string FormatTemplate<T>(T item, object template)
        {
            if (template == null)
                return null;

            if (template is string)
            {
                return StringHelper.FormatExpression(item, (string)template);
            }
            else if (template is Func<T, string>)
            {
                return ((Func<T, string>)template)(item);
            }
            else if (template is LambdaExpression)
            {
                return StringHelper.FormatExpression(item, (LambdaExpression)template);
            }

            throw new NotImplementedException("Unknown type of template (" + template.GetType() + ") in EditableFieldInfo.FormatTemplate");
        }

    }

    /// <summary>
    /// Each constructor sets exactly one of the two delegates. Validate uses the synchronous one
    /// first, then the asynchronous one, and throws only if both are null.
    /// </summary>
    public class ValidationBase : IValidation
    {
        Func<EditableFieldInfo, object, object, bool> validation;
        Func<EditableFieldInfo, object, object, Task<bool>> asyncValidation;

        public ValidationBase(Func<EditableFieldInfo, object, object, bool> validation, string error, string success = null)
        {
            ErrorMessage = error;
            SuccessMessage = success;
            this.validation = validation;
        }

        public ValidationBase(Func<EditableFieldInfo, object, object, Task<bool>> validation, string error, string success = null)
        {
            ErrorMessage = error;
            SuccessMessage = success;
            this.asyncValidation = validation;
        }

        public string ErrorMessage { get; set; }
        public string SuccessMessage { get; set; }

        public async Task<bool> Validate(EditableFieldInfo field, object value, object target)
        {
            if (validation != null)
                return validation(field, value, target);

            if (asyncValidation != null)
                return await asyncValidation(field, value, target);

            throw new Exception("Validation method is not defined");
        }

        /// <summary>
        /// Fails for null and for an empty string. Whitespace-only strings and any non-null,
        /// non-string value pass.
        /// </summary>
        public static IValidation Required(string requiredMessage, string successMessage = null)
        {
            return new ValidationBase(
                (EditableFieldInfo f, object val, object t) =>
                {
                    if (val == null)
                        return false;

                    if (val is string && string.IsNullOrEmpty((string)val))
                        return false;

                    return true;
                }, requiredMessage, successMessage
                );
        }

    }


    /// <summary>
    /// One option for a Select field. Selected starts false.
    /// </summary>
    public class FieldSelectItem
    {
        public string Title { get; set; }
        public object Value { get; set; }
        public bool Selected { get; set; } = false;
    }


    /// <summary>
    /// Grid and form settings for one editable type. Delete confirmation and create titles default
    /// to Czech texts, while sorting, deleting and autosave are on by default.
    /// </summary>
    public class EditableOptions
    {
        public virtual string DeleteConfirm { get; set; } = "Opravdu chcete smazat vybraný záznam?";

        public string CreateTitle { get; set; } = "Nový záznam";


        public string GridTitle { get; set; }
        public string GridDescription { get; set; }
        public string EditTitle { get; set; }
        public string EditDescription { get; set; }

        public bool AllowSort { get; set; } = true;
        public bool AllowFilter { get; set; } = false;

        /// <summary>
        /// Povolit editaci v modalním okně pouze s obsahem EditorBox
        /// </summary>  
        public bool AllowPopupEdit { get; set; } = false;

        /// <summary>
        /// Povolit vytvoření v modalním okně pouze s obsahem EditorBox
        /// </summary>      
        public bool AllowPopupCreate { get; set; } = false;

        /// <summary>
        /// Povolit mazání v gridu
        /// </summary>    
        public bool AllowDelete { get; set; } = true;

        /// <summary>
        /// Jestli se mají pokazdé uložit všechny změny v komponentách v kolekci Editable o komponentách
        /// </summary> 
        public bool AllowAutosave { get; set; } = true;

        /// <summary>
        /// Přidá dodatečný obsah pro formulář
        /// </summary>       
        public Func<EditableContext, EditableOptions, RenderFragment> OnEditableRender { get; set; }

        public Func<EditableContext,string> OnGetDeleteConfirm { get; set; }

        /// <summary>
        /// Uses the hook's text when the hook exists and returns non-null; otherwise falls back to
        /// DeleteConfirm.
        /// </summary>
        public virtual string GetDeleteConfirm(EditableContext context) => OnGetDeleteConfirm?.Invoke(context) ?? DeleteConfirm;
    }

    /// <summary>
    /// Validace emailu
    /// </summary>
    public class EmailValidation : ValidationBase
    {

        /// <summary>
        /// The pattern allows surrounding whitespace and dot-separated atoms before @. The domain
        /// is either dotted labels or a bracketed three-octet numeric prefix, followed by two or
        /// more letters or 1 to 3 digits.
        /// </summary>
        public static string EmailAddress = @"^\s*[a-zA-Z0-9!#$%&'*+\-/=?^_`{|}~]+(\.[a-zA-Z0-9!#$%&'*+\-/=?^_`{|}~]+)*@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,}|[0-9]{1,3})\s*$";
        static System.Text.RegularExpressions.Regex regexValidator;


        /// <summary>
        /// The static validation method is handed to the synchronous base constructor. An empty or
        /// missing error message is replaced by a Czech default.
        /// </summary>
        public EmailValidation(string error = null, string success = null) : base(validation, error, success)
        {
            if (string.IsNullOrEmpty(this.ErrorMessage))
                this.ErrorMessage = "Zadaný e-mail není platný";
        }

        /// <summary>
        /// The value is cast to string, so a non-string value throws InvalidCastException. A null
        /// value reaches Regex.IsMatch, which throws ArgumentNullException.
        /// </summary>
        static bool validation(EditableFieldInfo field, object value, object target)
        {
            return ValidateEmail((string)value);
        }

        public static bool ValidateEmail(string email)
        {
            // The regex is built with RegexOptions.Compiled on the first call and then cached in a
            // static field. Changing EmailAddress after that first call has no effect on
            // validation.
            if (regexValidator == null)
                regexValidator = new System.Text.RegularExpressions.Regex(EmailAddress, System.Text.RegularExpressions.RegexOptions.Compiled);
            return regexValidator.IsMatch(email);
        }
    }
}
