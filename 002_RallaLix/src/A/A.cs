/*
 * Turns engine objects into their registered wrappers, reusing one wrapper per engine instance.
 * bhb(object) finds a factory by walking the runtime type's base chain and then its interfaces,
 * and caches the result in proxies. B decides whether a value needs that conversion and rebuilds
 * one-dimensional arrays as typed wrapper arrays. The static constructor fills casts and
 * fullCasts, and the remaining overloads convert arrays, sequences and string maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

#nullable enable

namespace A {
	/// <summary>Converts between .NET and Java objects keeping track of proxies.</summary>
	static partial class A {
		/// <summary>Token of the internal wrapper constructors; only its default (null) is passed.</summary>
		internal sealed class bab { }

		/// <summary>
		/// Keys compare by reference and are held weakly, so a wrapper lives as long as its engine
		/// object and the same instance maps to the same wrapper.
		/// </summary>
		static ConditionalWeakTable<object, object> proxies = new ConditionalWeakTable<object, object>();

		// contains Func<T, Object>
		static List<Delegate> supportedCasts = new List<Delegate>();
		static Dictionary<Type, Func<object, Object>> casts = new Dictionary<Type, Func<object, object>>();
		static Dictionary<Type, Type> fullCasts = new Dictionary<Type, Type>();

		public static object? bhb(object? value) {
			// A null value returns before GetValue, which does not accept a null key.
			return value == null ? null : proxies.GetValue(value, it => {
				// Search the superclass chain for a matching cast
				for (Type? type = it.GetType(); type != null; type = type.BaseType) {
					lock (casts) {
						if (casts.TryGetValue(type, out var cast)) {
							return cast(it);
						}
					}
				}
				// Interfaces are only tried when no class in the base chain is registered.
				foreach (var iface in it.GetType().GetInterfaces()) {
					if (casts.TryGetValue(iface, out var interfaceCast)) {
						return interfaceCast(it);
					}
				}

				throw new InvalidOperationException(baa.bgq.n() + it.GetType().FullName);
			});
		}

		static Type? getFullCast(Type type) {
			lock (casts) {
				for (Type? current = type; current != null; current = current.BaseType) {
					if (fullCasts.TryGetValue(current, out var target)) {
						return target;
					}
				}
				return null;
			}
		}

		static bool hasCast(Type type) {
			lock (casts) {
				for (Type? current = type; current != null; current = current.BaseType) {
					if (casts.ContainsKey(current)) {
						return true;
					}
				}
				return type.GetInterfaces().Any(casts.ContainsKey);
			}
		}

		public static object? B(object? value) {
			if (value == null || value is string || value.GetType().IsPrimitive) return value;
			if (value is Array array && array.Rank == 1) {
				Type? elementType = array.GetType().GetElementType();
				if (elementType != null && !elementType.IsPrimitive && hasCast(elementType)) {
					var converted = array.Cast<object>().Select(A.bhb).ToArray();
					// The registered wrapper type is preferred. Without one, the type of the first
					// non-null element is used, for example Element[] becomes
					// RallaLix.Dom.Element[].
					Type? targetType = getFullCast(elementType) ?? converted.FirstOrDefault(it => it != null)?.GetType();
					// If any converted element is not an instance of the chosen type, the object[]
					// is returned as is, because Array.Copy into the typed array would fail.
					if (targetType == null || converted.Any(it => it != null && !targetType.IsInstanceOfType(it))) {
                        return converted;
                    }

					Array typed = Array.CreateInstance(targetType, converted.Length);
					Array.Copy(converted, typed, converted.Length);
					return typed;
				}
			}
			// Reached by non-array values and by arrays that are multidimensional or whose
			// elements are primitive or unregistered. Such a value is converted only if its own
			// type has a cast and is otherwise returned unchanged.
			return hasCast(value.GetType()) ? bhb(value) : value;
		}

		// Convenience methods for converting arrays and collections.

		public static TOut[]? bhb<TIn,TOut>(TIn[]? items, Func<TIn,TOut> convert) {
			return items == null ? null : Array.ConvertAll(items, it => convert(it));
		}

		public static IReadOnlyList<TOut>? bhb<TIn,TOut>(IEnumerable<TIn>? items, Func<TIn,TOut> convert) {
			return items?.Select(convert)?.ToList()?.AsReadOnly();
		}

		public static IReadOnlyDictionary<string, string>? bhb(RallaLix.Java.Util.Map<string, string>? javaMap) {
			if(javaMap == null) return null;
			Dictionary<string, string>? result = new Dictionary<string, string>();
			foreach (var entry in javaMap.EntrySet()) {
				// A null key from the Java map would make the Dictionary indexer throw.
				result[entry.GetKey()] = entry.GetValue();
			}
			return result;
		}

		public static RallaLix.Java.Util.Map<string, string>? bhb(IDictionary<string, string>? dictionary) {
			if(dictionary == null) return null;
			RallaLix.Java.Util.LinkedHashMap<string, string>? result = new RallaLix.Java.Util.LinkedHashMap<string, string>();
			foreach (var entry in dictionary) {
				result.Put(entry.Key, entry.Value);
			}
			return result;
		}
	}
}
