/*
 * Lazily walks a view tree depth-first and yields every descendant of the requested view type in
 * child order, excluding the root itself. Each match comes before its own descendants.
 */
using Android.Views;
using System.Collections.Generic;

namespace Android.Views
{
    public static class ViewGroupExtensions
    {
        public static IEnumerable<T> GetChildrenOfType<T>(this ViewGroup viewGroup) where T : View
        {
            for (var i = 0; i < viewGroup.ChildCount; i++)
            {
                var child = viewGroup.GetChildAt(i);
                if (child is T t)
                {
                    yield return t;
                }
                // A child that matches and is also a ViewGroup is yielded first and then searched
                // too.
                if (child is ViewGroup vg)
                {
                    foreach (var childOfChild in GetChildrenOfType<T>(vg))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
