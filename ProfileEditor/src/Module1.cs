/*
 * Serializes configuration values and map entries to and from streams, and supplies the iterator,
 * node and tree helpers for four tree-shaped containers, plus module startup and exit state
 * handling. Scalar values are copied through the address that fqb returns for a given byte width.
 * Strings and multiplexed values are passed to other routines. Map entries are written key first
 * and then the value at offset 24. The trees share one layout: the container keeps its head node
 * at offset 0 and an int at offset 4, and each node keeps pointer fields at offsets 0, 4 and 8, a
 * flag byte at 13 that marks the head, and its entry from offset 16. The flags crx, cse and csb
 * are read by NeedsInitialization and cleared by ExitCallback, so the order of those calls decides
 * whether initialization can run again.
 */
using System;

internal partial class Module1
{
/// <summary>
/// Passes the data pointer first and the stream second to gbx, the reverse of this method's
/// parameter order.
/// </summary>
internal static unsafe void Write( akn* stream, Conf.ValueMultiplexedDouble* data )
{
   gbx(data, stream);
}

/// <summary>
/// Zeroes the ints at offsets 0 and 4 before gbp runs, so gbp sees zeroed fields, then returns the
/// same pointer for chaining.
/// </summary>
internal static unsafe std.qi* ConstructTree( std.qi* a )
{
   *(int*)((nint)a + 0) = 0;
   *(int*)((nint)a + 4) = 0;
   gbp((std.qk*)a);
   return a;
}

/// <summary>
/// Does the same as the one-argument form; _Parg is never read.
/// </summary>
internal static unsafe std.qk* ConstructTree( std.qk* a, std.jb* _Parg )
{
   *(int*)((nint)a + 0) = 0;
   *(int*)((nint)a + 4) = 0;
   gbp(a);
   return a;
}

/// <summary>
/// The stream's first field points to an object whose own first field is passed to fqb with a width
/// of 1. The byte at offset 4 of the value is stored at the address fqb returns, and Read, Load and
/// ReadFrom copy it back from the same offset.
/// </summary>
internal static unsafe void WriteTo( Conf.ValueBool* a, akn* s )
{
   akm* b = *(akm**)((nint)s + 0);
   *(byte*)((nint)fqb(*(ams.Traits.X86**)((nint)b + 0), 1) + 0) = *(byte*)((nint)a + 4);
}

internal static unsafe void WriteTo( Conf.ValueInt* a, akn* s )
{
   akm* b = *(akm**)((nint)s + 0);
   *(int*)((nint)fqb(*(ams.Traits.X86**)((nint)b + 0), 4) + 0) = *(int*)((nint)a + 4);
}

/// <summary>
/// The double sits at offset 8 rather than 4, so a change to this value layout must update WriteTo,
/// Read, Load and ReadFrom together.
/// </summary>
internal static unsafe void WriteTo( Conf.ValueDouble* a, akn* s )
{
   akm* b = *(akm**)((nint)s + 0);
   *(double*)((nint)fqb(*(ams.Traits.X86**)((nint)b + 0), 8) + 0) = *(double*)((nint)a + 8);
}

/// <summary>
/// Strings are passed to fxr with the text field at offset 4, and no width is fixed here.
/// </summary>
internal static unsafe void WriteTo( Conf.ValueGString* a, akn* s )
{
   fxr(s, (std.ey*)((nint)a + 4));
}

/// <summary>
/// Copies the one byte back into offset 4 and returns the stream unchanged so reads can be chained.
/// It must run at the same stream position the matching WriteTo used.
/// </summary>
internal static unsafe akr* Read( akr* a, Conf.ValueBool* data )
{
   akr* b;
   akm* c;
   c = *(akm**)((nint)a + 0);
   *(byte*)((nint)data + 4) = *(byte*)((nint)fqb(*(ams.Traits.X86**)((nint)c + 0), 1) + 0);
   b = a;
   return b;
}

/// <summary>
/// Does the same as the bool form with a width of 4.
/// </summary>
internal static unsafe akr* Read( akr* a, Conf.ValueInt* data )
{
   akr* b;
   akm* c;
   c = *(akm**)((nint)a + 0);
   *(int*)((nint)data + 4) = *(int*)((nint)fqb(*(ams.Traits.X86**)((nint)c + 0), 4) + 0);
   b = a;
   return b;
}

internal static unsafe akr* Read( akr* a, Conf.ValueDouble* data )
{
   akr* b;
   akm* c;
   c = *(akm**)((nint)a + 0);
   *(double*)((nint)data + 8) = *(double*)((nint)fqb(*(ams.Traits.X86**)((nint)c + 0), 8) + 0);
   b = a;
   return b;
}

/// <summary>
/// Reads strings through fyr, the counterpart of the fxr call in WriteTo.
/// </summary>
internal static unsafe akr* Read( akr* a, Conf.ValueGString* data )
{
   akr* b;
   fyr(a, (std.ey*)((nint)data + 4));
   b = a;
   return b;
}

/// <summary>
/// Reads multiplexed values through gez, with data first and stream second, and returns the input
/// stream.
/// </summary>
internal static unsafe akr* Read( akr* a, Conf.ValueMultiplexedBool* data )
{
   akr* b;
   gez(data, a);
   b = a;
   return b;
}

internal static unsafe akr* Read( akr* a, Conf.ValueMultiplexedGString* data )
{
   akr* b;
   gfa(data, a);
   b = a;
   return b;
}

internal static unsafe akr* Read( akr* a, Conf.ValueMultiplexedInt* data )
{
   akr* b;
   gfb(data, a);
   b = a;
   return b;
}

internal static unsafe akr* Read( akr* a, Conf.ValueMultiplexedDouble* data )
{
   akr* b;
   gfc(data, a);
   b = a;
   return b;
}

/// <summary>
/// Zeroes only the ints at offsets 0 and 4. _Val1 and the tag arguments are ignored, and nothing is
/// allocated.
/// </summary>
internal static unsafe std.sc* ConstructPair( std.sc* a, std._One_then_variadic_args_t __unnamed000, std.jb* _Val1, std._Zero_then_variadic_args_t* b )
{
   *(int*)((nint)a + 0) = 0;
   *(int*)((nint)a + 4) = 0;
   return a;
}

/// <summary>
/// Writes the double that data points to with a width of 8 and returns the stream for chaining.
/// </summary>
internal static unsafe akn* Write( akn* a, double* data )
{
   akn* b;
   akm* c;
   c = *(akm**)((nint)a + 0);
   *(double*)((nint)fqb(*(ams.Traits.X86**)((nint)c + 0), 8) + 0) = *data;
   b = a;
   return b;
}

/// <summary>
/// Zeroes the same two ints as ConstructPair, and no gbp call follows as it does in ConstructTree.
/// </summary>
internal static unsafe std.rk* ConstructEmpty( std.rk* a, std._Zero_then_variadic_args_t A_0 )
{
   *(int*)((nint)a + 0) = 0;
   *(int*)((nint)a + 4) = 0;
   return a;
}

/// <summary>
/// Has the same effect as Read but returns nothing, and both must keep the offsets WriteTo uses.
/// </summary>
internal static unsafe void Load( akr* stream, Conf.ValueBool* data )
{
   akm* a = *(akm**)((nint)stream + 0);
   *(byte*)((nint)data + 4) = *(byte*)((nint)fqb(*(ams.Traits.X86**)((nint)a + 0), 1) + 0);
}

internal static unsafe void Load( akr* stream, Conf.ValueInt* data )
{
   akm* a = *(akm**)((nint)stream + 0);
   *(int*)((nint)data + 4) = *(int*)((nint)fqb(*(ams.Traits.X86**)((nint)a + 0), 4) + 0);
}

internal static unsafe void Load( akr* stream, Conf.ValueDouble* data )
{
   akm* a = *(akm**)((nint)stream + 0);
   *(double*)((nint)data + 8) = *(double*)((nint)fqb(*(ams.Traits.X86**)((nint)a + 0), 8) + 0);
}

internal static unsafe void Load( akr* stream, Conf.ValueGString* data )
{
   fyr(stream, (std.ey*)((nint)data + 4));
}

/// <summary>
/// The multiplexed Load overloads share gez, gfa, gfb and gfc with the Read overloads, so changing
/// one of those routines changes both forms.
/// </summary>
internal static unsafe void Load( akr* stream, Conf.ValueMultiplexedBool* data )
{
   gez(data, stream);
}

internal static unsafe void Load( akr* stream, Conf.ValueMultiplexedGString* data )
{
   gfa(data, stream);
}

internal static unsafe void Load( akr* stream, Conf.ValueMultiplexedInt* data )
{
   gfb(data, stream);
}

internal static unsafe void Load( akr* stream, Conf.ValueMultiplexedDouble* data )
{
   gfc(data, stream);
}

/// <summary>
/// Takes the inner object directly, skipping the first dereference that Write(akn*, double*)
/// performs.
/// </summary>
internal static unsafe void Write( akm* a, double* data )
{
   *(double*)((nint)fqb(*(ams.Traits.X86**)((nint)a + 0), 8) + 0) = *data;
}

/// <summary>
/// Advances the iterator in place through ebp and returns the same pointer, like a prefix
/// increment.
/// </summary>
internal static unsafe std.ajp* Increment( std.ajp* a )
{
   std.ajp* b;
   ebp((std.qa*)a);
   b = a;
   return b;
}

/// <summary>
/// Treats the 32-bit value at offset 0 as the node address and returns that address plus 16, where
/// each node's entry begins. KeyMatches reads keys at the same offset.
/// </summary>
internal static unsafe std.sm* Dereference( std.ajp* a )
{
   std.sm* b;
   b = (std.sm*)((nint)(*(int*)((nint)a + 0)) + 16);
   return b;
}

/// <summary>
/// Compares only the node values at offset 0, and the two flags reduce to true when they differ.
/// For example, two iterators on node 0x1000 give c = 1 and d = 0, so the result is false.
/// </summary>
internal static unsafe bool NotEqual( std.ajt* a, std.ajt* _Right )
{
   int c;
   bool b;
   if ((*(int*)((nint)a + 0)) == (*(int*)((nint)_Right + 0)))
      c = 1;
   else
      c = 0;
   int d;
   if ((byte)c == 0)
      d = 1;
   else
      d = 0;
   b = d != 0;
   return b;
}

internal static unsafe std.sm* Dereference( std.ajt* a )
{
   std.sm* b;
   b = (std.sm*)((nint)(*(int*)((nint)a + 0)) + 16);
   return b;
}

/// <summary>
/// Advances through ebj, the same routine the ajs overload uses.
/// </summary>
internal static unsafe std.ajo* Increment( std.ajo* a )
{
   std.ajo* b;
   ebj((std.qc*)a);
   b = a;
   return b;
}

internal static unsafe std.sk* Dereference( std.ajo* a )
{
   std.sk* b;
   b = (std.sk*)((nint)(*(int*)((nint)a + 0)) + 16);
   return b;
}

/// <summary>
/// Performs the same address check as the other NotEqual overloads, for another iterator type.
/// </summary>
internal static unsafe bool NotEqual( std.ajs* a, std.ajs* _Right )
{
   int c;
   bool b;
   if ((*(int*)((nint)a + 0)) == (*(int*)((nint)_Right + 0)))
      c = 1;
   else
      c = 0;
   int d;
   if ((byte)c == 0)
      d = 1;
   else
      d = 0;
   b = d != 0;
   return b;
}

/// <summary>
/// Follows the same node-plus-16 rule as the ajo overload.
/// </summary>
internal static unsafe std.sk* Dereference( std.ajs* a )
{
   std.sk* b;
   b = (std.sk*)((nint)(*(int*)((nint)a + 0)) + 16);
   return b;
}

internal static unsafe std.ajn* Increment( std.ajn* a )
{
   std.ajn* b;
   ebg((std.qd*)a);
   b = a;
   return b;
}

internal static unsafe std.sj* Dereference( std.ajn* a )
{
   std.sj* b;
   b = (std.sj*)((nint)(*(int*)((nint)a + 0)) + 16);
   return b;
}

internal static unsafe bool NotEqual( std.ajr* a, std.ajr* _Right )
{
   int c;
   bool b;
   if ((*(int*)((nint)a + 0)) == (*(int*)((nint)_Right + 0)))
      c = 1;
   else
      c = 0;
   int d;
   if ((byte)c == 0)
      d = 1;
   else
      d = 0;
   b = d != 0;
   return b;
}

internal static unsafe std.ajm* Increment( std.ajm* a )
{
   std.ajm* b;
   ebm((std.qb*)a);
   b = a;
   return b;
}

internal static unsafe std.sl* Dereference( std.ajm* a )
{
   std.sl* b;
   b = (std.sl*)((nint)(*(int*)((nint)a + 0)) + 16);
   return b;
}

internal static unsafe bool NotEqual( std.ajq* a, std.ajq* _Right )
{
   int c;
   bool b;
   if ((*(int*)((nint)a + 0)) == (*(int*)((nint)_Right + 0)))
      c = 1;
   else
      c = 0;
   int d;
   if ((byte)c == 0)
      d = 1;
   else
      d = 0;
   b = d != 0;
   return b;
}

internal static unsafe std.sl* Dereference( std.ajq* a )
{
   std.sl* b;
   b = (std.sl*)((nint)(*(int*)((nint)a + 0)) + 16);
   return b;
}

/// <summary>
/// Builds the end iterator by taking the container's first field, the head node, as the iterator's
/// node, then attaching the iterator to the container with dgr.
/// </summary>
internal static unsafe std.ajn* End( std.qk* a, std.ajn* b )
{
   std.qr* c;
   std.ajn* d;
   std.ry* f;
   c = (std.qr*)a;
   f = *(std.ry**)((nint)c + 0);
   *(std.ry**)((nint)b + 0) = f;
   dgr((std._Iterator_base0*)((nint)b + 0), (void*)c);
   d = b;
   return d;
}

/// <summary>
/// Returns the pointer as is, with no state to set.
/// </summary>
internal static unsafe std.qs* ConstructAllocator( std.qs* a )
{
   return a;
}

internal static unsafe std.ajs* End( std.ql* a, std.ajs* b )
{
   std.qu* c;
   std.ajs* d;
   std.rz* f;
   c = (std.qu*)a;
   f = *(std.rz**)((nint)c + 0);
   *(std.rz**)((nint)b + 0) = f;
   dgr((std._Iterator_base0*)((nint)b + 0), (void*)c);
   d = b;
   return d;
}

internal static unsafe std.ajo* End( std.ql* a, std.ajo* b )
{
   std.qu* c;
   std.ajo* d;
   std.rz* f;
   c = (std.qu*)a;
   f = *(std.rz**)((nint)c + 0);
   *(std.rz**)((nint)b + 0) = f;
   dgr((std._Iterator_base0*)((nint)b + 0), (void*)c);
   d = b;
   return d;
}

/// <summary>
/// Performs the same two steps as the other End overloads for the qm container.
/// </summary>
internal static unsafe std.ajq* End( std.qm* a, std.ajq* b )
{
   std.qx* c;
   std.ajq* d;
   std.sa* f;
   c = (std.qx*)a;
   f = *(std.sa**)((nint)c + 0);
   *(std.sa**)((nint)b + 0) = f;
   dgr((std._Iterator_base0*)((nint)b + 0), (void*)c);
   d = b;
   return d;
}

internal static unsafe std.ajm* End( std.qm* a, std.ajm* b )
{
   std.qx* c;
   std.ajm* d;
   std.sa* f;
   c = (std.qx*)a;
   f = *(std.sa**)((nint)c + 0);
   *(std.sa**)((nint)b + 0) = f;
   dgr((std._Iterator_base0*)((nint)b + 0), (void*)c);
   d = b;
   return d;
}

internal static unsafe std.ajt* End( std.qn* a, std.ajt* b )
{
   std.ra* c;
   std.ajt* d;
   std.sb* f;
   c = (std.ra*)a;
   f = *(std.sb**)((nint)c + 0);
   *(std.sb**)((nint)b + 0) = f;
   dgr((std._Iterator_base0*)((nint)b + 0), (void*)c);
   d = b;
   return d;
}

internal static unsafe std.ajp* End( std.qn* a, std.ajp* b )
{
   std.ra* c;
   std.ajp* d;
   std.sb* f;
   c = (std.ra*)a;
   f = *(std.sb**)((nint)c + 0);
   *(std.sb**)((nint)b + 0) = f;
   dgr((std._Iterator_base0*)((nint)b + 0), (void*)c);
   d = b;
   return d;
}

/// <summary>
/// Stores the given node at offset 0 and then registers the iterator through dgr, the same order
/// End uses with the head node.
/// </summary>
internal static unsafe std.ajn* ConstructIterator( std.ajn* a, std.ry* A_0, std.qr* A_1 )
{
   *(std.ry**)((nint)a + 0) = A_0;
   dgr((std._Iterator_base0*)((nint)a + 0), (void*)A_1);
   return a;
}

internal static unsafe std.ajs* ConstructIterator( std.ajs* a, std.rz* A_0, std.qu* A_1 )
{
   *(std.rz**)((nint)a + 0) = A_0;
   dgr((std._Iterator_base0*)((nint)a + 0), (void*)A_1);
   return a;
}

internal static unsafe std.ajo* ConstructIterator( std.ajo* a, std.rz* A_0, std.qu* A_1 )
{
   *(std.rz**)((nint)a + 0) = A_0;
   dgr((std._Iterator_base0*)((nint)a + 0), (void*)A_1);
   return a;
}

internal static unsafe std.ajq* ConstructIterator( std.ajq* a, std.sa* A_0, std.qx* A_1 )
{
   *(std.sa**)((nint)a + 0) = A_0;
   dgr((std._Iterator_base0*)((nint)a + 0), (void*)A_1);
   return a;
}

internal static unsafe std.ajm* ConstructIterator( std.ajm* a, std.sa* A_0, std.qx* A_1 )
{
   *(std.sa**)((nint)a + 0) = A_0;
   dgr((std._Iterator_base0*)((nint)a + 0), (void*)A_1);
   return a;
}

internal static unsafe std.ajt* ConstructIterator( std.ajt* a, std.sb* A_0, std.ra* A_1 )
{
   *(std.sb**)((nint)a + 0) = A_0;
   dgr((std._Iterator_base0*)((nint)a + 0), (void*)A_1);
   return a;
}

/// <summary>
/// Mirrors the ajt overload, and both point into the same qn tree type.
/// </summary>
internal static unsafe std.ajp* ConstructIterator( std.ajp* a, std.sb* A_0, std.ra* A_1 )
{
   *(std.sb**)((nint)a + 0) = A_0;
   dgr((std._Iterator_base0*)((nint)a + 0), (void*)A_1);
   return a;
}

internal static unsafe std.ajr* ConstructIterator( std.ajr* a, std.ry* A_0, std.qr* A_1 )
{
   *(std.ry**)((nint)a + 0) = A_0;
   dgr((std._Iterator_base0*)((nint)a + 0), (void*)A_1);
   return a;
}

/// <summary>
/// Returns true exactly when both iterators hold the same node address, and NotEqual is its
/// negation.
/// </summary>
internal static unsafe bool AreEqual( std.ajt* a, std.ajt* _Right )
{
   int c;
   bool b;
   if ((*(int*)((nint)a + 0)) == (*(int*)((nint)_Right + 0)))
      c = 1;
   else
      c = 0;
   b = c != 0;
   return b;
}

/// <summary>
/// The ajt overload shares ebp with ajp, and ajs shares ebj with ajo, so each pair advances the
/// same way.
/// </summary>
internal static unsafe std.ajt* Increment( std.ajt* a )
{
   std.ajt* b;
   ebp((std.qa*)a);
   b = a;
   return b;
}

internal static unsafe bool AreEqual( std.ajs* a, std.ajs* _Right )
{
   int c;
   bool b;
   if ((*(int*)((nint)a + 0)) == (*(int*)((nint)_Right + 0)))
      c = 1;
   else
      c = 0;
   b = c != 0;
   return b;
}

internal static unsafe std.ajs* Increment( std.ajs* a )
{
   std.ajs* b;
   ebj((std.qc*)a);
   b = a;
   return b;
}

internal static unsafe bool AreEqual( std.ajr* a, std.ajr* _Right )
{
   int c;
   bool b;
   if ((*(int*)((nint)a + 0)) == (*(int*)((nint)_Right + 0)))
      c = 1;
   else
      c = 0;
   b = c != 0;
   return b;
}

/// <summary>
/// Advances through ebg, the same routine as the ajn overload.
/// </summary>
internal static unsafe std.ajr* Increment( std.ajr* a )
{
   std.ajr* b;
   ebg((std.qd*)a);
   b = a;
   return b;
}

/// <summary>
/// Follows the same node-plus-16 rule as the other Dereference overloads.
/// </summary>
internal static unsafe std.sj* Dereference( std.ajr* a )
{
   std.sj* b;
   b = (std.sj*)((nint)(*(int*)((nint)a + 0)) + 16);
   return b;
}

internal static unsafe bool AreEqual( std.ajq* a, std.ajq* _Right )
{
   int c;
   bool b;
   if ((*(int*)((nint)a + 0)) == (*(int*)((nint)_Right + 0)))
      c = 1;
   else
      c = 0;
   b = c != 0;
   return b;
}

internal static unsafe std.ajq* Increment( std.ajq* a )
{
   std.ajq* b;
   ebm((std.qb*)a);
   b = a;
   return b;
}

/// <summary>
/// Writes the entry's key with fxk from offset 0, then its one-byte value from offset 24. ReadEntry
/// reads in that order, so swapping these steps would misalign every later read.
/// </summary>
internal static unsafe void WriteEntry( akn* stream, std.sl* data )
{
   akm* a;
   fxk(stream, (std.ex*)data);
   a = *(akm**)((nint)stream + 0);
   *(byte*)((nint)fqb(*(ams.Traits.X86**)((nint)a + 0), 1) + 0) = *(byte*)((nint)data + 24);
}

/// <summary>
/// Has the same shape, with a 4-byte int at offset 24.
/// </summary>
internal static unsafe void WriteEntry( akn* stream, std.sk* data )
{
   akm* a;
   fxk(stream, (std.ex*)data);
   a = *(akm**)((nint)stream + 0);
   *(int*)((nint)fqb(*(ams.Traits.X86**)((nint)a + 0), 4) + 0) = *(int*)((nint)data + 24);
}

/// <summary>
/// Has the same shape, with an 8-byte double at offset 24.
/// </summary>
internal static unsafe void WriteEntry( akn* stream, std.sm* data )
{
   akm* a;
   fxk(stream, (std.ex*)data);
   a = *(akm**)((nint)stream + 0);
   *(double*)((nint)fqb(*(ams.Traits.X86**)((nint)a + 0), 8) + 0) = *(double*)((nint)data + 24);
}

/// <summary>
/// Repeats Load with the arguments swapped, and offsets 4 and 8 follow WriteTo.
/// </summary>
internal static unsafe void ReadFrom( Conf.ValueBool* a, akr* s )
{
   akm* b = *(akm**)((nint)s + 0);
   *(byte*)((nint)a + 4) = *(byte*)((nint)fqb(*(ams.Traits.X86**)((nint)b + 0), 1) + 0);
}

/// <summary>
/// Copies 4 bytes into offset 4, the counterpart of WriteTo for ints.
/// </summary>
internal static unsafe void ReadFrom( Conf.ValueInt* a, akr* s )
{
   akm* b = *(akm**)((nint)s + 0);
   *(int*)((nint)a + 4) = *(int*)((nint)fqb(*(ams.Traits.X86**)((nint)b + 0), 4) + 0);
}

internal static unsafe void ReadFrom( Conf.ValueDouble* a, akr* s )
{
   akm* b = *(akm**)((nint)s + 0);
   *(double*)((nint)a + 8) = *(double*)((nint)fqb(*(ams.Traits.X86**)((nint)b + 0), 8) + 0);
}

internal static unsafe void ReadFrom( Conf.ValueGString* a, akr* s )
{
   fyr(s, (std.ey*)((nint)a + 4));
}

/// <summary>
/// Builds a const iterator on the same node. The container comes from GetContainer, which returns
/// null for any argument, so dgr receives null as the container.
/// </summary>
internal static unsafe std.alf* ToConstIterator( std.ajp* a, std.alf* b )
{
   std.alf* c;
   std.sb* d;
   std.ra* f;
   f = (std.ra*)GetContainer((std._Iterator_base0*)((nint)a + 0));
   d = *(std.sb**)((nint)a + 0);
   *(std.sb**)((nint)b + 0) = d;
   dgr((std._Iterator_base0*)((nint)b + 0), (void*)f);
   c = b;
   return c;
}

internal static unsafe std.alg* ToConstIterator( std.ajo* a, std.alg* b )
{
   std.alg* c;
   std.rz* d;
   std.qu* f;
   f = (std.qu*)GetContainer((std._Iterator_base0*)((nint)a + 0));
   d = *(std.rz**)((nint)a + 0);
   *(std.rz**)((nint)b + 0) = d;
   dgr((std._Iterator_base0*)((nint)b + 0), (void*)f);
   c = b;
   return c;
}

/// <summary>
/// Follows the same steps as the other ToConstIterator overloads for the qr-based iterator.
/// </summary>
internal static unsafe std.alh* ToConstIterator( std.ajn* a, std.alh* b )
{
   std.alh* c;
   std.ry* d;
   std.qr* f;
   f = (std.qr*)GetContainer((std._Iterator_base0*)((nint)a + 0));
   d = *(std.ry**)((nint)a + 0);
   *(std.ry**)((nint)b + 0) = d;
   dgr((std._Iterator_base0*)((nint)b + 0), (void*)f);
   c = b;
   return c;
}

internal static unsafe std.ali* ToConstIterator( std.ajm* a, std.ali* b )
{
   std.ali* c;
   std.sa* d;
   std.qx* f;
   f = (std.qx*)GetContainer((std._Iterator_base0*)((nint)a + 0));
   d = *(std.sa**)((nint)a + 0);
   *(std.sa**)((nint)b + 0) = d;
   dgr((std._Iterator_base0*)((nint)b + 0), (void*)f);
   c = b;
   return c;
}

/// <summary>
/// Reads 8 bytes into *data and returns the stream for chaining.
/// </summary>
internal static unsafe akr* Read( akr* a, double* data )
{
   akr* b;
   akm* c;
   c = *(akm**)((nint)a + 0);
   *data = *(double*)((nint)fqb(*(ams.Traits.X86**)((nint)c + 0), 8) + 0);
   b = a;
   return b;
}

/// <summary>
/// Mirrors the non-const ConstructIterator: it stores the node at offset 0, then calls dgr.
/// </summary>
internal static unsafe std.alf* ConstructIterator( std.alf* a, std.sb* A_0, std.ra* A_1 )
{
   *(std.sb**)((nint)a + 0) = A_0;
   dgr((std._Iterator_base0*)((nint)a + 0), (void*)A_1);
   return a;
}

internal static unsafe std.alg* ConstructIterator( std.alg* a, std.rz* A_0, std.qu* A_1 )
{
   *(std.rz**)((nint)a + 0) = A_0;
   dgr((std._Iterator_base0*)((nint)a + 0), (void*)A_1);
   return a;
}

internal static unsafe std.alh* ConstructIterator( std.alh* a, std.ry* A_0, std.qr* A_1 )
{
   *(std.ry**)((nint)a + 0) = A_0;
   dgr((std._Iterator_base0*)((nint)a + 0), (void*)A_1);
   return a;
}

internal static unsafe std.ali* ConstructIterator( std.ali* a, std.sa* A_0, std.qx* A_1 )
{
   *(std.sa**)((nint)a + 0) = A_0;
   dgr((std._Iterator_base0*)((nint)a + 0), (void*)A_1);
   return a;
}

/// <summary>
/// Reads through the inner object directly, the counterpart of Write(akm*, double*).
/// </summary>
internal static unsafe void Read( akm* a, double* data )
{
   *data = *(double*)((nint)fqb(*(ams.Traits.X86**)((nint)a + 0), 8) + 0);
}

/// <summary>
/// Visits every node reachable from the pointer at offset 4 of the head node and releases each one.
/// The walk stops at a node whose byte at offset 13 is nonzero, which is how the head is told
/// apart. Afterwards the head's pointer fields at offsets 0, 4 and 8 all point at the head itself,
/// and the int at offset 4 of the container is set to 0.
/// </summary>
internal static unsafe void Clear( std.qk* a )
{
   std.ry* b, c;
   std.qr* d;
   d = (std.qr*)a;
   b = *(std.ry**)((nint)d + 0);
   c = *(std.ry**)((nint)b + 4);
   // For each node, dvw first handles the pointer at offset 8. The pointer at offset 0 is then
   // saved before dzu releases the node, because the node cannot be read after release.
   while (*(sbyte*)((nint)c + 13) == 0)
   {
      std.ry* f;
      std.ry** h;
      dvw((std.qr*)d, (std.qs*)a, *(std.ry**)((nint)c + 8));
      h = (std.ry**)((nint)c + 0);
      f = c;
      c = *(std.ry**)((nint)h + 0);
      dzu((std.qs*)a, f);
    }
   *(std.ry**)((nint)b + 4) = b;
   *(std.ry**)((nint)b + 0) = b;
   *(std.ry**)((nint)b + 8) = b;
   *(int*)((nint)d + 4) = 0;
}

/// <summary>
/// Performs the same walk as Clear(std.qk*), using dwb and dzy.
/// </summary>
internal static unsafe void Clear( std.ql* a )
{
   std.rz* b, c;
   std.qu* d;
   d = (std.qu*)a;
   b = *(std.rz**)((nint)d + 0);
   c = *(std.rz**)((nint)b + 4);
   while (*(sbyte*)((nint)c + 13) == 0)
   {
      std.rz* f;
      std.rz** h;
      dwb((std.qu*)d, (std.qv*)a, *(std.rz**)((nint)c + 8));
      h = (std.rz**)((nint)c + 0);
      f = c;
      c = *(std.rz**)((nint)h + 0);
      dzy((std.qv*)a, f);
    }
   *(std.rz**)((nint)b + 4) = b;
   *(std.rz**)((nint)b + 0) = b;
   *(std.rz**)((nint)b + 8) = b;
   *(int*)((nint)d + 4) = 0;
}

/// <summary>
/// Performs the same walk, using dwg and eac.
/// </summary>
internal static unsafe void Clear( std.qm* a )
{
   std.sa* b, c;
   std.qx* d;
   d = (std.qx*)a;
   b = *(std.sa**)((nint)d + 0);
   c = *(std.sa**)((nint)b + 4);
   while (*(sbyte*)((nint)c + 13) == 0)
   {
      std.sa* f;
      std.sa** h;
      dwg((std.qx*)d, (std.qy*)a, *(std.sa**)((nint)c + 8));
      h = (std.sa**)((nint)c + 0);
      f = c;
      c = *(std.sa**)((nint)h + 0);
      eac((std.qy*)a, f);
    }
   *(std.sa**)((nint)b + 4) = b;
   *(std.sa**)((nint)b + 0) = b;
   *(std.sa**)((nint)b + 8) = b;
   *(int*)((nint)d + 4) = 0;
}

/// <summary>
/// Performs the same walk, using dwl and eag.
/// </summary>
internal static unsafe void Clear( std.qn* a )
{
   std.sb* b, c;
   std.ra* d;
   d = (std.ra*)a;
   b = *(std.sb**)((nint)d + 0);
   c = *(std.sb**)((nint)b + 4);
   while (*(sbyte*)((nint)c + 13) == 0)
   {
      std.sb* f;
      std.sb** h;
      dwl((std.ra*)d, (std.rb*)a, *(std.sb**)((nint)c + 8));
      h = (std.sb**)((nint)c + 0);
      f = c;
      c = *(std.sb**)((nint)h + 0);
      eag((std.rb*)a, f);
    }
   *(std.sb**)((nint)b + 4) = b;
   *(std.sb**)((nint)b + 0) = b;
   *(std.sb**)((nint)b + 8) = b;
   *(int*)((nint)d + 4) = 0;
}

/// <summary>
/// Reads the key with fyc, then the one-byte value into offset 24, mirroring WriteEntry for this
/// entry type.
/// </summary>
internal static unsafe void ReadEntry( akr* stream, std.sl* data )
{
   akm* a;
   fyc(stream, (std.ex*)data);
   a = *(akm**)((nint)stream + 0);
   *(byte*)((nint)data + 24) = *(byte*)((nint)fqb(*(ams.Traits.X86**)((nint)a + 0), 1) + 0);
}

/// <summary>
/// Reads the key, then a 4-byte int into offset 24.
/// </summary>
internal static unsafe void ReadEntry( akr* stream, std.sk* data )
{
   akm* a;
   fyc(stream, (std.ex*)data);
   a = *(akm**)((nint)stream + 0);
   *(int*)((nint)data + 24) = *(int*)((nint)fqb(*(ams.Traits.X86**)((nint)a + 0), 4) + 0);
}

internal static unsafe void ReadEntry( akr* stream, std.sm* data )
{
   akm* a;
   fyc(stream, (std.ex*)data);
   a = *(akm**)((nint)stream + 0);
   *(double*)((nint)data + 24) = *(double*)((nint)fqb(*(ams.Traits.X86**)((nint)a + 0), 8) + 0);
}

/// <summary>
/// The key is the entry's first member, so the entry pointer itself serves as the key pointer.
/// ExtractKey relies on the same layout.
/// </summary>
internal static unsafe std.ex* GetKey( std.sm* _Val )
{
   return (std.ex*)_Val;
}

internal static unsafe std.ex* GetKey( std.sk* _Val )
{
   return (std.ex*)_Val;
}

internal static unsafe std.ex* GetKey( std.sj* _Val )
{
   return (std.ex*)_Val;
}

internal static unsafe std.ex* GetKey( std.sl* _Val )
{
   return (std.ex*)_Val;
}

/// <summary>
/// Each ReleaseNode overload passes its node holder to a routine specific to its type.
/// </summary>
internal static unsafe void ReleaseNode( std.alr* a )
{
   efe((std.sp*)a);
}

internal static unsafe void ReleaseNode( std.als* a )
{
   efm((std.sr*)a);
}

internal static unsafe void ReleaseNode( std.alt* a )
{
   efq((std.ss*)a);
}

internal static unsafe void ReleaseNode( std.alu* a )
{
   efi((std.sq*)a);
}

/// <summary>
/// Each MaxSize overload returns a fixed limit that does not depend on its argument.
/// </summary>
internal static unsafe uint MaxSize( std.qs* A_0 )
{
   uint a = 67108863;
   return a;
}

internal static unsafe uint MaxSize( std.qv* A_0 )
{
   uint a = 97612893;
   return a;
}

internal static unsafe uint MaxSize( std.qy* A_0 )
{
   uint a = 97612893;
   return a;
}

internal static unsafe uint MaxSize( std.rb* A_0 )
{
   uint a = 89478485;
   return a;
}

internal static unsafe std.ex* ExtractKey( std.sl* _Val )
{
   return (std.ex*)_Val;
}

/// <summary>
/// Returns true when the bound node is not the head, meaning its byte at 13 is zero, and eop(key,
/// key at node offset 16) is false. The &amp;&amp; short-circuits, so a head bound gives false
/// without calling eop.
/// </summary>
internal static unsafe bool KeyMatches( std.qm* a, std.sa* _Bound, std.ex* _Keyval )
{
   int b;
   bool c;
   if (*(sbyte*)((nint)_Bound + 13) == 0 && !eop(_Keyval, (std.ex*)((nint)_Bound + 16)))
      b = 1;
   else
      b = 0;
   c = b != 0;
   return c;
}

internal static unsafe std.ex* ExtractKey( std.sj* _Val )
{
   return (std.ex*)_Val;
}

internal static unsafe bool KeyMatches( std.qk* a, std.ry* _Bound, std.ex* _Keyval )
{
   int b;
   bool c;
   if (*(sbyte*)((nint)_Bound + 13) == 0 && !eop(_Keyval, (std.ex*)((nint)_Bound + 16)))
      b = 1;
   else
      b = 0;
   c = b != 0;
   return c;
}

internal static unsafe std.ex* ExtractKey( std.sk* _Val )
{
   return (std.ex*)_Val;
}

internal static unsafe bool KeyMatches( std.ql* a, std.rz* _Bound, std.ex* _Keyval )
{
   int b;
   bool c;
   if (*(sbyte*)((nint)_Bound + 13) == 0 && !eop(_Keyval, (std.ex*)((nint)_Bound + 16)))
      b = 1;
   else
      b = 0;
   c = b != 0;
   return c;
}

internal static unsafe std.ex* ExtractKey( std.sm* _Val )
{
   return (std.ex*)_Val;
}

internal static unsafe bool KeyMatches( std.qn* a, std.sb* _Bound, std.ex* _Keyval )
{
   int b;
   bool c;
   if (*(sbyte*)((nint)_Bound + 13) == 0 && !eop(_Keyval, (std.ex*)((nint)_Bound + 16)))
      b = 1;
   else
      b = 0;
   c = b != 0;
   return c;
}

/// <summary>
/// Returns null for every iterator, and the argument is not read.
/// </summary>
internal static unsafe std._Container_base0* GetContainer( std._Iterator_base0* a )
{
   return null;
}

/// <summary>
/// Compares the data that starts at offset 4 of each type_info, and reports equality when
/// __std_type_info_compare returns 0.
/// </summary>
internal static unsafe bool TypeInfoEquals( type_info* a, type_info* _Other )
{
   return (byte)(__std_type_info_compare((__std_type_info_data*)((nint)a + 4), (__std_type_info_data*)((nint)_Other + 4)) == 0 ? 1 : 0) != 0;
}

/// <summary>
/// Scans at most _N two-byte units and returns a pointer to the first one equal to _C, or null when
/// none match or _N is 0. For example, "abc" with 'c' and _N 3 returns _S advanced by 4 bytes,
/// while _N 2 returns null.
/// </summary>
internal static unsafe char* wmemchr( char* _S, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U2)] char _C, uint _N )
{
   while (0 < _N)
   {
      if (*(ushort*)_S == _C)
         return _S;
      _S = (char*)((nint)(_S) + 2);
      _N = _N - 1;
   }
   return null;
}

/// <summary>
/// Converts the last Win32 error for eha. Values that are zero or negative as an int pass through
/// unchanged. Positive codes keep their low 16 bits and are OR'd with 2147942400, which sets the
/// sign bit. For example, 5 becomes 2147942405, passed as the int -2147024891.
/// </summary>
internal static void MapLastError()
{
   uint a = GetLastError();
   uint b;
   if ((int)a <= 0)
      b = a;
   else
      b = a & 65535 | 2147942400;
   eha((int)b);
}

internal static uint GetDefaultValue()
{
   return 3;
}

/// <summary>
/// Returns null for a null window object, and otherwise the pointer stored at offset 32.
/// </summary>
internal static unsafe HWND__* GetSafeHwnd( CWnd* a )
{
   HWND__* b;
   if (a == null)
      b = null;
   else
      b = *(HWND__**)((nint)(a) + 32);
   return b;
}

/// <summary>
/// Allocates nothing and returns the given address, so the caller constructs in place there.
/// </summary>
internal static unsafe void* PlacementNew( uint __unnamed000, void* _Where, q.__clr_placement_new_t __unnamed002 )
{
   return _Where;
}

internal static unsafe void* PlacementNew( uint __unnamed000, void* _Where, ah.__clr_placement_new_t __unnamed002 )
{
   void* a;
   a = _Where;
   return a;
}

/// <summary>
/// Reads IsBridgeEnabled on every call, and the result is not cached.
/// </summary>
internal static bool SapsCommonResourcesBridge_isBridgeEnabled()
{
   bool b = SapsCommonResources.Translator.IsBridgeEnabled;
   return b ;
}

/// <summary>
/// Keeps both exceptions on the thrown one, so neither cause is lost.
/// </summary>
internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
{
   throw new g.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
}

/// <summary>
/// Wraps the message in g.ModuleLoadException, and the two-argument overload also keeps an inner
/// exception.
/// </summary>
internal static void ThrowModuleLoadException(String errorMessage)
{
   throw new g.ModuleLoadException(errorMessage);
}

internal static void ThrowModuleLoadException(String errorMessage, Exception innerException)
{
   throw new g.ModuleLoadException(errorMessage, innerException);
}

/// <summary>
/// Adds the handler to g.ModuleUninitializer._ModuleUninitializer.
/// </summary>
internal static void RegisterModuleUninitializer(EventHandler handler)
{
   g.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
}

/// <summary>
/// Copies the 16-byte native GUID field by field: a 32-bit value, two 16-bit values, then the eight
/// bytes at offsets 8 to 15, in the order the Guid constructor takes them.
/// </summary>
[System.Security.SecuritySafeCritical]
internal static unsafe Guid ToGuid(_GUID* guid)
{
   return new Guid((uint)(*(int*)((nint)guid + 0)), *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6), *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10), *(byte*)((nint)guid + 11), *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13), *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));
}

/// <summary>
/// Returns false while __scrt_native_dllmain_reason is 0 or 1, and true for any other value.
/// </summary>
internal static bool __scrt_is_safe_for_managed_code()
{
   uint a = __scrt_native_dllmain_reason;
      switch (a) {
              case 0U:
              case 1U:
                      return false;
              default:
                      return true;
              }
}

/// <summary>
/// Ignores cookie and returns 0.
/// </summary>
[System.Security.SecuritySafeCritical]
internal static unsafe int KeepAliveCallback(void* cookie)
{
   GC.KeepAlive(int.MaxValue);
   return 0;
}

/// <summary>
/// Returns true when gjv() holds and crx is false, or when gjw() holds, cse is false and the native
/// startup state is uninitialized. ExitCallback clears crx and cse, so this can return true again
/// after it runs.
/// </summary>
[System.Security.SecuritySafeCritical]
internal static bool NeedsInitialization()
{
   int a;
   if ((gjv() && !crx) || (gjw() && !cse && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized))
      a = 1;
   else
      a = 0;
   return (byte)a != 0;
}

/// <summary>
/// Reads crv without changing it.
/// </summary>
internal static bool IsFlagSet()
{
   return crv;
}

/// <summary>
/// Each Reset method restores one field: the counters to 0, the flag to false, and the progress
/// fields to NotStarted.
/// </summary>
internal static void ResetCountA()
{
   crz = 0;
}

internal static void ResetCountB()
{
   crt = 0;
}

internal static void ResetFlag()
{
   csc = false;
}

internal static void ResetProgressA()
{
   csd = g.Progress.NotStarted;
}

internal static void ResetProgressB()
{
   csa = g.Progress.NotStarted;
}

internal static void ResetProgressC()
{
   crr = g.Progress.NotStarted;
}

internal static void ResetProgressD()
{
   cru = g.Progress.NotStarted;
}

/// <summary>
/// Passes the failure message to gkx, then calls gjz.
/// </summary>
[System.Security.SecuritySafeCritical]
internal static unsafe void ReportDefaultDomainFailure(g.LanguageSupport* a)
{
   gkx((ams*)a, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
   gjz();
}

/// <summary>
/// Runs _app_exit_callback directly.
/// </summary>
[System.Security.SecurityCritical]
internal static void InvokeAppExitCallback()
{
   _app_exit_callback();
}

/// <summary>
/// Runs _exit_callback first and then clears crx. If csb is set, _cexit runs before the native
/// startup state returns to uninitialized and csb is cleared, so that branch runs once per setting
/// of csb. cse is cleared last in every case, and the method returns 0.
/// </summary>
[System.Security.SecurityCritical]
internal static unsafe int ExitCallback(void* cookie)
{
   _exit_callback();
   crx = false;
   if (csb)
   {
      _cexit();
      __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
      csb = false;
   }
   cse = false;
   return 0;
}

}
