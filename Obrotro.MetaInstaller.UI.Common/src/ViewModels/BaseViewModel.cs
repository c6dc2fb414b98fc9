using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using Obrotro.Console.Common;

namespace Obrotro.MetaInstaller.UI.Common.ViewModels
{
    /// <summary>
    /// Base of the view models: change notices named by lambdas rather than strings.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value in the field and raises the change notice of the member the last lambda names
        /// (a property, or a field: the member's name is used). Nothing happens when the value is unchanged.
        /// </summary>
        protected void OnPropertyChanged<T>(ref T field, T value, Expression<Func<T>> propertyExpression)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(propertyExpression);
        }

        /// <summary>
        /// Stores the value in the property the first lambda names on another object, e.g. () =&gt; UserPrefs.LSPort,
        /// then raises the change notice of the member the last lambda names. Nothing happens when the value is
        /// unchanged, so a handler that sets the same value again does not start over.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> targetExpression, T value, Expression<Func<T>> propertyExpression)
        {
            var target = (MemberExpression)targetExpression.Body;
            var property = (PropertyInfo)target.Member;
            object owner = GetValue(target.Expression);
            if (EqualityComparer<T>.Default.Equals((T)property.GetValue(owner, null), value))
            {
                return;
            }

            property.SetValue(owner, value, null);
            RaisePropertyChanged(propertyExpression);
        }

        /// <summary>
        /// Calls the handler each time the object owning the named member, e.g. BaseDataModel in
        /// () =&gt; BaseDataModel.Result, raises the change notice of that member. The owner is the one the
        /// lambda reads now.
        /// </summary>
        protected void RegisterOnPropertyChangedHandler<T>(Expression<Func<T>> propertyExpression, Action handler)
        {
            var member = (MemberExpression)propertyExpression.Body;
            var owner = (INotifyPropertyChanged)GetValue(member.Expression);
            string name = member.Member.Name;
            owner.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == name)
                {
                    handler();
                }
            };
        }

        private void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(ReflectionUtilities.GetPropertyName(propertyExpression)));
            }
        }

        /// <summary>
        /// The value of a lambda's sub-expression: the object the lambda was written in, or a chain of properties
        /// read from it.
        /// </summary>
        private static object GetValue(Expression expression)
        {
            var member = expression as MemberExpression;
            return member != null
                ? ((PropertyInfo)member.Member).GetValue(GetValue(member.Expression), null)
                : ((ConstantExpression)expression).Value;
        }
    }
}
