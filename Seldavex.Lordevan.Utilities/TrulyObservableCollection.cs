using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Seldavex.Lordevan.Utilities
{
	/// <summary>
	/// Defines the <see cref="TrulyObservableCollection{T}" />
	/// Class TrulyObservableCollection.
	/// Một implementation của ObservableCollection có thể notify cho việc nội bộ items thay đổi với implementation của INotifyPropertyChanged.
	/// https://stackoverflow.com/questions/670577/observablecollection-doesnt-support-addrange-how-to-avoid-notification-spam
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public sealed class TrulyObservableCollection<T>
		: ObservableCollection<T>, INotifyPropertyChanged
		where T : INotifyPropertyChanged
	{
		/// <summary>
		/// Constructor cho TrulyObservableCollection
		/// </summary>
		public TrulyObservableCollection()
		{
			// Handling its own CollectionChanged keeps item subscriptions in step with later adds,
			// removes and replaces, which report entries in NewItems and OldItems.
			CollectionChanged += UpdateRegisteredItems;
		}

		/// <summary>
		/// Constructor cho TrulyObservableCollection
		/// </summary>
		/// <param name="collection">
		/// The collection <see cref="IList{T}" /> danh sách items
		/// </param>
		public TrulyObservableCollection(IList<T> collection) : base(collection)
		{
			// The base constructor copies the entries without raising CollectionChanged, so they
			// have to be subscribed here directly.
			foreach (var item in collection)
			{
				item.PropertyChanged += OnItemOnPropertyChanged;
			}

			CollectionChanged += UpdateRegisteredItems;
		}

		/// <summary>
		/// Update EventHandler PropertyChangedEventHandler
		/// </summary>
		/// <param name="s">
		/// The s <see cref="object" />
		/// </param>
		/// <param name="e">
		/// The e <see cref="NotifyCollectionChangedEventArgs" />
		/// </param>
		private void UpdateRegisteredItems(object s, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				foreach (INotifyPropertyChanged item in e.NewItems)
				{
					item.PropertyChanged += OnItemOnPropertyChanged;
				}
			}

			// A Replace reports both lists, so the new entry is subscribed above and the old one
			// is unsubscribed here.
			if (e.OldItems != null)
			{
				foreach (INotifyPropertyChanged item in e.OldItems)
				{
					if (item is null)
					{
						return;
					}
					
					item.PropertyChanged -= OnItemOnPropertyChanged;
				}
			}
		}

		/// <summary>
		/// Clear raises a Reset without OldItems, so the entries are unsubscribed here first.
		/// </summary>
		protected override void ClearItems()
		{
			foreach (var item in Items)
			{
				item.PropertyChanged -= OnItemOnPropertyChanged;
			}

			base.ClearItems();
		}

		/// <summary>
		/// Thêm danh sách items (ds hàng hoá)
		/// </summary>
		/// <param name="collection">
		/// The collection <see cref="IList{T}" /> ds hàng hoá
		/// </param>
		public void AddRange(IList<T> collection)
		{
			// The Add notification below subscribes the items.
			foreach (var item in collection)
			{
				Items.Add(item);
			}

			// One Add notification carries the whole list, so listeners are told once rather than
			// once per entry. The copy is an IList, so its entries become NewItems rather than the
			// list itself becoming one item.
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<T>(collection)));
		}

		/// <summary>
		/// Nghe sự kiện thay đổi property của group
		/// </summary>
		/// <param name="sender">
		/// The sender <see cref="object" /> đối tượng { T }
		/// </param>
		/// <param name="args">
		/// The args <see cref="PropertyChangedEventArgs" /> args Properties của đối tượng { T }
		/// </param>
		private void OnItemOnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// The entry itself is passed as sender so listeners can tell which one changed.
			OnPropertyChanged(sender, args.PropertyName);
		}

		/// <summary>
		/// Gets or sets the PropertyChanged
		/// </summary>
		public new event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// INotifyPropertyChanged maps to the event above, so the base notifications for Count and
		/// the indexer are passed on to it as well.
		/// </summary>
		/// <param name="e">
		/// The e <see cref="PropertyChangedEventArgs" />
		/// </param>
		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			PropertyChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Sealed cho thay đổi property của item trong List
		/// </summary>
		/// <param name="sender">
		/// The sender <see cref="object" /> đối tượng cha chưa items
		/// </param>
		/// <param name="propertyName">
		/// The propertyName <see cref="string" /> tên property thay đổi
		/// </param>
		private void OnPropertyChanged(object sender, string propertyName)
		{
			// Copying the delegate first means a handler removed after the null check cannot lead
			// to a call on null.
			var handlerCopy = PropertyChanged;

			if (handlerCopy != null)
			{
				var args = new PropertyChangedEventArgs(propertyName);
				handlerCopy(sender, args);
			}
		}
	}
}
