/*
 * Sequence of JSON tokens whose indexer takes any key object and yields another token sequence.
 */
using System.Collections.Generic;

namespace Newtonsoft.Json.Linq
{
	public interface IJEnumerable<T> : IEnumerable<T> where T : JToken
	{
		IJEnumerable<JToken> this[object key] { get; }
	}
}
