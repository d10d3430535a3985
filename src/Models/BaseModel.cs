using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [DebuggerNonUserCode]
        [GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        } 

        // The models raise changes by name, by property expression or with cached event args
        // (MemberName); all of them go through RaisePropertyChanged(PropertyChangedEventArgs).
        protected void RaisePropertyChanged(string propertyName) => RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
        protected void RaisePropertyChanged<T>(Expression<Func<T>> property) => RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        protected void NotifyPropertyChanged(string propertyName) => RaisePropertyChanged(propertyName);
        protected void OnPropertyChanged(string propertyName) => RaisePropertyChanged(propertyName);
        protected void FirePropertyChanged(PropertyChangedEventArgs eventArgs) => RaisePropertyChanged(eventArgs);
    }
}
