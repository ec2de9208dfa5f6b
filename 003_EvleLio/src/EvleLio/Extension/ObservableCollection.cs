/*
 * Copies any sequence into a new ObservableCollection, adding the items one at a time in source
 * order. A null source throws when it is enumerated.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;

namespace EvleLio.Extension
{
    public static class ObservableCollection
    {
       public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source, string highLightText = "")
{
    var obsCol                        = new ObservableCollection<T>();

    foreach (var item in source)
        obsCol.Add(item);

    return obsCol;
}
    }
}
