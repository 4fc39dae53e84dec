using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Silhouette.Processing.Experimental
{
	/// <summary>
	/// Defines a linked list which permits circular iteration by providing <see cref="NextOrFirst"/> and <see cref="PreviousOrLast"/> which are implemented in terms of the <see cref="LinkedListNode{T}.List"/> when required
	/// </summary>
	/// <typeparam name="T">The type of the items stored in the list</typeparam>
	/// <seealso cref="System.Collections.Generic.LinkedList{T}" />
	internal class CircularLinkedList<T> : LinkedList<T>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CircularLinkedList{T}" /> class.
		/// </summary>
		public CircularLinkedList()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CircularLinkedList{T}"/> class that
		/// contains elements copied from the specified <see cref="IEnumerable{T}"/> and has sufficient
		/// capacity to accommodate the number of elements copied.
		/// </summary>
		/// <param name="collection">The <see cref="IEnumerable{T}"/> whose elements are copied to the new <see cref="CircularLinkedList{T}"/>.</param>
		public CircularLinkedList(IEnumerable<T> collection)
			: base(collection)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CircularLinkedList{T}"/> class
		/// that is serializable with the specified <see cref="SerializationInfo"/> and <see cref="StreamingContext"/>.
		/// </summary>
		/// <param name="info">A <see cref="SerializationInfo"/> object containing the information required to serialize the <see cref="CircularLinkedList{T}"/>.</param>
		/// <param name="context">A <see cref="StreamingContext"/> object containing the source and destination of the serialized stream associated with the <see cref="CircularLinkedList{T}"/>.</param>
		protected CircularLinkedList(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Obtains the next node relative to the node provided, wrapping if this node is the last item in the list
		/// </summary>
		/// <param name="current">The current node.</param>
		/// <returns>if <paramref name="current"/> is the last node in the list, the result will be <see cref="LinkedListNode{T}.List"/>.<see cref="LinkedList{T}.First"/> , otherwise <see cref="LinkedListNode{T}.Next"/>. </returns>
		public LinkedListNode<T> NextOrFirst(LinkedListNode<T> current)
		{
			// current.List is used rather than this, so a node from any LinkedList wraps within
			// its own list. A node removed from its list has a null List and fails here.
			if (current.Next == null)
			{
				// In a one-node list the node is its own next.
				return current.List.First;
			}

			return current.Next;
		}

		/// <summary>
		/// Obtains the previous node relative to the node provided, wrapping if this node is the last item in the list
		/// </summary>
		/// <param name="current">The current node.</param>
		/// <returns>if <paramref name="current"/> is the first node in the list, the result will be <see cref="LinkedListNode{T}.List"/>.<see cref="LinkedList{T}.Last"/> , otherwise <see cref="LinkedListNode{T}.Previous"/>. </returns>
		public LinkedListNode<T> PreviousOrLast(LinkedListNode<T> current)
		{
			// Wraps at the first node, returning the last.
			if (current.Previous == null)
			{
				return current.List.Last;
			}

			return current.Previous;
		}

		/// <summary>
		/// Reverses the construction of the list
		/// </summary>
		/// <returns>the new list created</returns>
		public CircularLinkedList<T> Reverse()
		{
			// Values are copied into a new list, so the original and its nodes are untouched. As
			// an instance method this hides Enumerable.Reverse when called on a
			// CircularLinkedList.
			var res = new CircularLinkedList<T>();

			foreach (var item in this)
			{
				// Adding each value at the front in forward order reverses it: 1,2,3 becomes
				// 3,2,1.
				res.AddFirst(item);
			}

			return res;
		}
	}
}
