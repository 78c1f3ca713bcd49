using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace WELVAVEX.Api.IOs {


  /// <summary>
  /// Class that provides a use-and-throw IEnumerable so that we don't leave the monitor locked.
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public class SafeEnumerator<T> : IEnumerator<T> {

    private readonly IEnumerator<T> innerEnumerator;
    private readonly object lockObject;

    /// <summary>
    /// Initializes a new instance of the <see cref="SafeEnumerator&lt;T&gt;"/> class.
    /// </summary>
    /// <param name="enumerable">The enumerable that used.</param>
    /// <param name="lockObject">The lock object that is entered immediately.</param>
    public SafeEnumerator(IEnumerable<T> enumerable, object lockObject) {
      this.lockObject = lockObject;
      // The lock is taken at construction and held until Dispose; callers must dispose, for
      // example with foreach or using, or the monitor stays entered.
      Monitor.Enter(lockObject);
      // If GetEnumerator throws, the lock is already entered and no instance is returned to
      // release it.
      this.innerEnumerator = enumerable.GetEnumerator();
    }

    #region Methods

    /// <summary>
    /// Gets the element in the collection at the current position of the enumerator.
    /// </summary>
    /// <value></value>
    /// <returns>
    /// The element in the collection at the current position of the enumerator.
    /// </returns>
    public T Current {
      get { return this.innerEnumerator.Current; }
    }

    /// <summary>
    /// Gets the element in the collection at the current position of the enumerator.
    /// </summary>
    /// <value></value>
    /// <returns>
    /// The element in the collection at the current position of the enumerator.
    /// </returns>
    Object IEnumerator.Current {
      get { return this.Current; }
    }

    /// <summary>
    /// Exits the monitor if entered.
    /// </summary>
    public void Dispose() {
      // Must be called on the same thread that created the enumerator and only once, since
      // Monitor.Exit requires ownership.
      Monitor.Exit(this.lockObject);
    }


    /// <summary>
    /// Advances the enumerator to the next element of the collection.
    /// </summary>
    /// <returns>
    /// true if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.
    /// </returns>
    /// <exception cref="T:System.InvalidOperationException">
    /// The collection was modified after the enumerator was created.
    /// </exception>
    public bool MoveNext() {
      return this.innerEnumerator.MoveNext();

    }

    /// <summary>
    /// Sets the enumerator to its initial position, which is before the first element in the collection.
    /// </summary>
    /// <exception cref="T:System.InvalidOperationException">
    /// The collection was modified after the enumerator was created.
    /// </exception>
    /// <exception cref="T:System.NotSupportedException">
    /// The collection was modified after the enumerator was created.
    /// </exception>
    public void Reset() {
      this.innerEnumerator.Reset();
    }
    #endregion
  }
}
