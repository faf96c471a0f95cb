using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Seldavex.Lordevan.Utilities
{
    /// <summary>
    /// Calls the handler registered for a property of the source each time the source reports
    /// that property changed.
    /// </summary>
    public class PropertyObserver<T> where T : INotifyPropertyChanged
    {
        private readonly T source;

        private readonly Dictionary<string, Action<T>> handlers = new Dictionary<string, Action<T>>();

        public PropertyObserver(T source)
        {
            this.source = source;
            source.PropertyChanged += OnSourcePropertyChanged;
        }

        public PropertyObserver<T> RegisterHandler(Expression<Func<T, object>> property, Action<T> handler)
        {
            // A value-type property arrives wrapped in a conversion to object.
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            handlers[((MemberExpression)body).Member.Name] = handler;
            return this;
        }

        private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != null && handlers.TryGetValue(e.PropertyName, out var handler))
            {
                handler(source);
            }
        }
    }
}
