using System;
using System.Collections.Generic;

// A Dictionary that scenes and prefabs can hold as a field (the concrete subclasses name its types).
[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue> {

	public SerializableDictionary(){}

	public SerializableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary){}
}
