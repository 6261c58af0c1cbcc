using System;

namespace tangooboera_
{
	/// <summary>
	/// PrefixSearchableSortedList の、あるキーで始まる単語を前後にたどるハンドル。
	/// </summary>
	public interface IndexHandle : ICloneable
	{
		string Key { get; }
		object Value { get; }
		bool Head { get; }
		bool Tail { get; }
		bool Next();
		bool Prev();
	}
}
