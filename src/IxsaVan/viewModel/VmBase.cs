/*
 * Gives the view models change notification and a per-property error store for WPF bindings.
 * Setters call notify, which takes the caller's name. Validation adds messages with AddError or
 * AddErrors and clears them with RemoveErrors. AddError raises no event, so any direct caller must
 * follow it with RaiseErrorsChanged for the field to refresh. GetErrors() exposes the whole store,
 * keyed by property name, to code outside the view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace IxsaVan.viewModel {
/// <summary>
/// Base of the view models: property change notification and the errors shown beside each field.
/// </summary>
public abstract class VmBase : INotifyPropertyChanged, INotifyDataErrorInfo {
    /// <summary>
    /// PropertyChanged is raised only through notify.
    /// </summary>
    public event PropertyChangedEventHandler               PropertyChanged;
    public event EventHandler<DataErrorsChangedEventArgs>  ErrorsChanged;
    /// <summary>
    /// A key stays present until RemoveErrors deletes it.
    /// </summary>
    protected Dictionary<string, List<string>>             errors    { get; } = new Dictionary<string, List<string>>();
    /// <summary>
    /// Counts only keys that still hold at least one message.
    /// </summary>
    public bool                                            HasErrors => errors.Any(e => e.Value.Any());

    /// <summary>
    /// When called from a setter without an argument, CallerMemberName supplies the property's
    /// name.
    /// </summary>
    protected void notify ([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    protected void RaiseErrorsChanged (string propertyName) => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    /// <summary>
    /// Ignores a message the property already has, so running validation twice does not double it.
    /// </summary>
    protected void AddError (string propertyName, string mensagem) {
        if (!errors.TryGetValue(propertyName, out var mensagens))
            errors[propertyName] = mensagens = new List<string>();
        if (!mensagens.Contains(mensagem))
            mensagens.Add(mensagem);
    }
    /// <summary>
    /// Adds every message first and then raises one ErrorsChanged per key, even when every message
    /// was a duplicate.
    /// </summary>
    protected void AddErrors (Dictionary<string, List<string>> outrosErros) {
        foreach (var erro in outrosErros) {
            foreach (var mensagem in erro.Value)
                AddError(erro.Key, mensagem);
            RaiseErrorsChanged(erro.Key);
        }
    }
    /// <summary>
    /// Raises ErrorsChanged even when the property had no errors. This makes the view recheck the
    /// field either way.
    /// </summary>
    protected void RemoveErrors ([CallerMemberName] string propertyName = null) {
        errors.Remove(propertyName);
        RaiseErrorsChanged(propertyName);
    }
    /// <summary>
    /// Returns the live dictionary, not a copy, so changes made by the caller change the view
    /// model's errors.
    /// </summary>
    public Dictionary<string, List<string>> GetErrors () => errors;
    /// <summary>
    /// A null name, or a name with no entry, gives an empty sequence rather than null.
    /// </summary>
    public IEnumerable GetErrors (string propertyName) => propertyName != null && errors.TryGetValue(propertyName, out var mensagens) ? mensagens : Enumerable.Empty<string>();
}
}
