/*
 * Declares fixed-size value types whose only content is one private 64-bit field, marked as native
 * C++ classes so managed code can hold them by value or through pointers without seeing their
 * members. CFSLoggerStrategyAdapter reserves 16 bytes, and each _Guard_type reserves 8 bytes. The
 * many _Guard_type declarations share one name and one layout but sit in separate namespaces, so
 * each is a distinct type. No type here declares methods, and no code here reads or writes the
 * fields.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace f
{
	/// <summary>
	/// Size = 16 overrides the 8 bytes the single field needs, so Marshal.SizeOf and unsafe sizeof
	/// report 16 and a copy by value moves all 16 bytes. The upper 8 bytes have no field name and
	/// can be reached only through a pointer.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct CFSLoggerStrategyAdapter
	{
		/// <summary>
		/// Sequential layout with one field puts it at offset 0, covering bytes 0 to 7 of the 16.
		/// No type here has an accessor for it, so managed code reads or sets it through a pointer
		/// to the struct.
		/// </summary>
		private long __m_pStrategy;
	}
}
namespace std.x.__l2
{
	/// <summary>
	/// Size = 8 matches the one long field exactly, so this type has no padding and its sizeof is
	/// 8. A zero-initialized instance, as from default, holds 0 in the field.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		/// <summary>
		/// The field is typed as long rather than as a pointer, so it holds 64 bits in a process of
		/// either width, and turning it into an address takes an explicit cast.
		/// </summary>
		private long __m_pSavedHandler;
	}
}
namespace std.y.__l2
{
	/// <summary>
	/// Same name, field and size as the _Guard_type above, but a separate type. One cannot be
	/// assigned to the other without a pointer cast, and code outside this namespace must qualify
	/// the name.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.z.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.aa.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.ab.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.ac.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.ad.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.ae.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.af.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.ag.__l2
{
	/// <summary>
	/// The attribute order differs from the neighbouring declarations but has no effect: the layout
	/// is still sequential and 8 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.ah.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.ai.__l2
{
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.aj.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.ak.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.al.__l2
{
	/// <summary>
	/// The struct has only a long field, so it is unmanaged and blittable. It can be pointed to,
	/// placed with stackalloc, and passed to native code with no marshaling conversion.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.am.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.an.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.ao.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.ap.__l2
{
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.aq.__l2
{
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.ar.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.at.__l2
{
	/// <summary>
	/// NativeCppClass adds metadata marking this as a native C++ type and does not change the
	/// layout that StructLayout sets.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.au.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.av.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.aw.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.ax.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.ay.__l2
{
	/// <summary>
	/// With the field private and no constructor declared, an instance from new or default starts
	/// with the field at 0, and no member gives managed code a named way to change it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.az.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.ba.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bb.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bc.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bd.__l2
{
	/// <summary>
	/// Adding a field would push the type past Size = 8 and break code that relies on an 8-byte
	/// stride. In an array of these, element i sits at byte 8 × i, so element 3 starts at byte 24.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.be.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bf.__l2
{
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bg.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bh.__l2
{
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bi.__l2
{
	/// <summary>
	/// Assignment copies all 8 bytes, so after a copy the original and the copy hold separate
	/// values and a later write to one does not reach the other.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bj.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bk.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bl.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bm.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bn.__l2
{
	/// <summary>
	/// The default ValueType.Equals compares field contents, so two instances holding the same long
	/// compare equal whatever memory they were read from.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bo.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bp.__l2
{
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bq.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.br.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bs.__l2
{
	/// <summary>
	/// Inside this namespace an unqualified _Guard_type resolves to this declaration rather than to
	/// a sibling's, even though all of them look identical.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bt.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bu.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bv.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bw.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bx.__l2
{
	/// <summary>
	/// Declaring this as a struct rather than a class keeps it off the managed heap when it is a
	/// local, so a pointer to it does not move during garbage collection.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.bz.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.ca.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.cb.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.cc.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.cd.__l2
{
	/// <summary>
	/// Like its siblings, this type carries exactly one long and nothing else, so a raw 8-byte
	/// block read from native memory maps onto it directly.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.ce.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.cf.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.cg.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.ch.__l2
{
	/// <summary>
	/// The attribute order is again reversed here, and again the order does not matter to the
	/// runtime.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct _Guard_type
	{
		private long __m_pSavedHandler;
	}
}
namespace std.ci.__l2
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Guard_type
	{
		/// <summary>
		/// These 8 bytes are the whole instance, so reading the long through a pointer to the
		/// struct reads the entire object.
		/// </summary>
		private long __m_pSavedHandler;
	}
}
