using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Facilities.classes {
public class ExtendedBindingList<T> : BindingList<T> {
    public ExtendedBindingList () { }
    public ExtendedBindingList (IList<T> itens) : base(itens) { }
    public void AddItem (T item) => Add(item);
    public void ClearAll () => Clear();
    /// <summary>
    /// Reorders the items ascending by the named property. No event is raised; ResetBindings
    /// refreshes the view.
    /// </summary>
    public void Sort (string propertyName) {
        var propriedade = typeof(T).GetProperty(propertyName);
        var ordenados   = Items.OrderBy(item => propriedade.GetValue(item)).ToList();
        Items.Clear();
        foreach (var item in ordenados)
            Items.Add(item);
    }
}
}
