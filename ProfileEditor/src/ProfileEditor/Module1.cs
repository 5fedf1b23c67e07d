/*
 * Helpers that work directly on native-layout memory: character strings whose text is stored
 * either inline or behind a pointer, tree and list nodes, a buffer that is either fixed or
 * heap-allocated, and a binary stream over a mem_buffer. On the writing side, an akn holds an akm
 * pointer in its first field, and that akm holds a mem_buffer pointer in its first field (fvs,
 * fvt). On the reading side, an akr holds the akm pointer (fwl). Every scalar read or write takes
 * its bytes from the location that fqb returns for a given size. Writers put fixed-width values
 * and length-prefixed strings there, so a reader must ask for the same sizes in the same order.
 */
using static ProfileEditor.Module1;
using System.Runtime.InteropServices;
using System;
using static ProfileEditor.ProfileEditor;
using static ProfileEditor.Conf;
namespace ProfileEditor
{
    internal partial class Module1
    {
        /// <summary>
        /// Sets the length and writes a terminating zero at index _New_size, so a new size of 3
        /// writes '\0' into _Ptr[3]. Nothing here checks that _New_size fits the storage, so
        /// callers must keep it within _Myres.
        /// </summary>
        internal static unsafe void ftr(std.ey* a, UInt32 _New_size)
        {
            char* _Ptr;
            char _Ch = '\0';
            a->_Mysize = (Int32)_New_size;
            // When _Myres is 7 or less, the characters start at the object's own address. Above 7,
            // _Bx._Ptr holds them. The char strings in this file all use 7 as the limit, and the
            // sbyte strings (std.ex) use 15.
            _Ptr = (char*)(a);
            if (a->_Myres > 7)
            {
                _Ptr = a->_Bx._Ptr;
            }
            _Ptr[_New_size] = _Ch;
        }
        /// <summary>
        /// Returns where the sbyte text of a lives, using the inline-or-pointer test with 15 as the
        /// limit.
        /// </summary>
        internal static unsafe sbyte* fts(std.ex* a)
        {
            sbyte* _Ptr;
            _Ptr = (sbyte*)(a);
            if (a->_Myres > 15)
            {
                _Ptr = a->_Bx._Ptr;
            }
            sbyte* _Tmp0 = _Ptr;
            return _Tmp0;
        }
        /// <summary>
        /// An offset equal to _Mysize is accepted and goes on to fty. Only a larger offset calls
        /// dsc first. For example, with a size of 5, an offset of 5 passes, and an offset of 6
        /// reaches dsc.
        /// </summary>
        internal static unsafe std.ex* ftt(std.ex* a, UInt32 _Off, UInt32 _Count)
        {
            if (a->_Mysize < _Off)
            {
                dsc();
            }
            std.ex* _Tmp0 = fty(a, _Off, _Count);
            return _Tmp0;
        }
        /// <summary>
        /// Passes the explicit _Mysize of _Right to esj, so a zero byte inside _Right is copied
        /// like any other byte instead of ending the copy.
        /// </summary>
        internal static unsafe std.ex* evd(std.ex* a, std.ex* _Right)
        {
            sbyte* _Ptr = ((sbyte*)(_Right));
            if (_Right->_Myres > 15)
            {
                _Ptr = _Right->_Bx._Ptr;
            }
            std.ex* _Tmp0 = esj(a, _Ptr, (UInt32)_Right->_Mysize);
            return _Tmp0;
        }
        /// <summary>
        /// Reinterprets the same address with no offset, so the akg view must begin where the akh
        /// object begins. ftw, fuz, fzr and the other one-line casts below work the same way.
        /// </summary>
        internal static unsafe std.akg* ftu(std.akh* a)
        {
            std.akg* _Tmp0 = ((std.akg*)(a));
            return _Tmp0;
        }
        internal static unsafe std.akj* ftw(std.aki* a)
        {
            std.akj* _Tmp0 = ((std.akj*)(a));
            return _Tmp0;
        }
        /// <summary>
        /// Fills both dispatch-table fields from cri and crh before recording t as the base. It
        /// returns a so the call can be chained.
        /// </summary>
        internal static unsafe Util.fu* ftz(Util.fu* a, MetaPropertyModel* t)
        {
            a->vfptr = cri;
            a->vbtable = crh;
            a->mbase_ = ((Conf.PropertyModelBase*)(t));
            return a;
        }
        /// <summary>
        /// Returns the logical inverse of dcu for the same pair.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool dap(std.ey* _Left, std.ey* _Right)
        {
            bool _Tmp0 = !(dcu(_Left, _Right));
            return _Tmp0;
        }
        /// <summary>
        /// Reads the first pointer-sized field of the iterator as its current character position.
        /// fuv does the same.
        /// </summary>
        internal static unsafe sbyte* fud(std.iz* _It)
        {
            sbyte* _Tmp0 = *((sbyte**)_It);
            return _Tmp0;
        }
        /// <summary>
        /// Returns true only when fvk produces a buffer, which is then handed to gta. A null result
        /// returns false without calling gta.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool fuf(Conf.PropertyModel* t, std.ey* fileName)
        {
            bool _Tmp1;
            mem_buffer* _Tmp0 = fvk(t, fileName);
            if (_Tmp0 == null)
            {
                _Tmp1 = false;
            }
            else
            {
                gta(_Tmp0);
                _Tmp1 = true;
            }
            return _Tmp1;
        }
        internal static unsafe std.ake* fuh(std.ake* _Val)
        {
            std.ake* _Tmp0 = ((std.ake*)(_Val));
            return _Tmp0;
        }
        /// <summary>
        /// Frees pBuff only when it is a separate allocation. When it is still the caller's fixed
        /// buffer, nothing is released.
        /// </summary>
        internal static unsafe void fui(sbyte* pBuff, sbyte* pszFixedBuffer, Int32 nFixedBufferLength)
        {
            if (pBuff != pszFixedBuffer)
            {
                free(((sbyte*)pBuff));
            }
        }
        internal static unsafe sbyte* fuk(sbyte* _Ptr)
        {
            sbyte* _Tmp0 = ((sbyte*)(_Ptr));
            return _Tmp0;
        }
        internal static unsafe std.akf* ful(std.akf* _Val)
        {
            std.akf* _Tmp0 = ((std.akf*)(_Val));
            return _Tmp0;
        }
        /// <summary>
        /// Ignores every argument except a and leaves the container empty: no node and a size of 0.
        /// </summary>
        internal static unsafe std.akk* fum(std.akk* a, std._One_then_variadic_args_t _One_then_variadic_args, std.jb* _Val1, std._Zero_then_variadic_args_t* _Val2)
        {
            a->_Mynode = ((std.akl*)(0));
            a->_Mysize = 0;
            return a;
        }
        /// <summary>
        /// Points *ppBuff at storage of at least nLength bytes. It reuses pszFixedBuffer whenever
        /// nLength fits, and otherwise uses zero-filled heap memory. Invalid arguments go to eha
        /// before any memory is touched.
        /// </summary>
        internal static unsafe void fun(sbyte** ppBuff, Int32 nLength, sbyte* pszFixedBuffer, Int32 nFixedBufferLength)
        {
            sbyte* pNewBuff;
            bool _Tmp0 = ppBuff != null;
            if (!_Tmp0)
            {
                eha(-2147024809);
            }
            if (nLength < 0)
            {
                eha(-2147024809);
            }
            if (pszFixedBuffer == null)
            {
                eha(-2147024809);
            }
            // This branch handles a buffer that is already on the heap: it grows with _recalloc,
            // or it is freed and swapped back to the fixed buffer. For example, with a fixed
            // length of 128, asking for 200 grows the heap block, and asking for 100 frees it. A
            // length exactly equal to the fixed length counts as fitting.
            if (*ppBuff != pszFixedBuffer)
            {
                if (nLength > nFixedBufferLength)
                {
                    pNewBuff = ((sbyte*)(_recalloc(*((void**)ppBuff), ((UInt32)nLength), ((UInt32)1))));
                    if (pNewBuff == null)
                    {
                        // A failed _recalloc calls eha before *ppBuff is overwritten, so the old
                        // heap pointer is still stored there.
                        eha(-2147024882);
                    }
                    *ppBuff = pNewBuff;
                }
                else
                {
                    free(((void*)*ppBuff));
                    *ppBuff = pszFixedBuffer;
                }
            }
            else if (nLength > nFixedBufferLength)
            {
                *ppBuff = ((sbyte*)(calloc(((UInt32)nLength), ((UInt32)1))));
            }
            else
            {
                *ppBuff = pszFixedBuffer;
            }
            // This final check also covers the calloc branch, which does not test its own result.
            bool _Tmp1 = *ppBuff != null;
            if (!_Tmp1)
            {
                eha(-2147024882);
            }
        }
        internal static unsafe std.hf* fuo(std.hf* _Val)
        {
            std.hf* _Tmp0 = ((std.hf*)(_Val));
            return _Tmp0;
        }
        /// <summary>
        /// Allocates a single node and links it to itself in all three directions, with _Isnil set.
        /// An empty tree therefore has a sentinel whose walks stop at once, and fvl and fza treat
        /// any node with nonzero _Isnil as the end.
        /// </summary>
        internal static unsafe std.akl* fup(std.akg* _Al)
        {
            std.akl* _Head = fuu(_Al, 1u);
            std.akl* _Tmp0;
            _Head->_Left = _Head;
            _Head->_Parent = _Head;
            _Head->_Right = _Head;
            _Head->_Color = 1;
            _Head->_Isnil = 1;
            _Tmp0 = _Head;
            return _Tmp0;
        }
        /// <summary>
        /// Hands back the stored facet pointer and clears the field, so the caller owns what it
        /// returns and a later release of a sees null.
        /// </summary>
        internal static unsafe std._Facet_base* fus(std.jy* a)
        {
            std._Facet_base* _Tmp0;
            void* _Ptr = null;
            _Tmp0 = ((std._Facet_base*)(a->_Ptr));
            a->_Ptr = _Ptr;
            return _Tmp0;
        }
        /// <summary>
        /// Reserves raw space for _Count nodes of 48 bytes each. The memory is not initialized
        /// here.
        /// </summary>
        internal static unsafe std.akl* fuu(std.akg* a, UInt32 _Count)
        {
            UInt32 _Size;
            void* _Tmp0;
            std.akl* _Tmp1;
            // 89478485 is the largest count whose product with 48 fits in a UInt32 (89478485 × 48
            // = 4294967280). The next count would wrap, so larger requests go to dgg first.
            if (_Count > 89478485u)
            {
                dgg();
            }
            _Size = _Count * 48u;
            // Requests of 4096 bytes or more go to dfm and smaller non-zero ones to dfz. A count
            // of zero returns null without allocating.
            if (_Size >= 4096u)
            {
                _Tmp0 = dfm(_Size);
            }
            else if (_Size != 0u)
            {
                _Tmp0 = dfz(_Size);
            }
            else
            {
                _Tmp0 = ((void*)(0));
            }
            _Tmp1 = ((std.akl*)(_Tmp0));
            return _Tmp1;
        }
        internal static unsafe sbyte* fuv(std.iz* a)
        {
            sbyte* _Tmp0 = *((sbyte**)a);
            return _Tmp0;
        }
        /// <summary>
        /// Searches a for _Right, starting at _Off, after resolving the inline-or-pointer storage
        /// of both strings with 7 as the limit. The result is a character index into a, or
        /// UInt32.MaxValue when nothing matches.
        /// </summary>
        internal static unsafe UInt32 fuw(std.ey* a, std.ey* _Right, UInt32 _Off)
        {
            char* _Hay = ((char*)(((void*)(a))));
            char* _Needle = ((char*)(((void*)(_Right))));
            if (_Right->_Myres > 7)
            {
                _Needle = ((char*)(_Right->_Bx._Ptr));
            }
            if (a->_Myres > 7)
            {
                _Hay = a->_Bx._Ptr;
            }
            UInt32 _Tmp0 = fvq(_Hay, (UInt32)a->_Mysize, _Off, _Needle, (UInt32)_Right->_Mysize);
            return _Tmp0;
        }
        internal static unsafe std.kd* fuz(std.kc* a)
        {
            std.kd* _Tmp0 = ((std.kd*)(a));
            return _Tmp0;
        }
        internal static unsafe std.akh* fvc(std.akh* a, std._Zero_then_variadic_args_t _Zero_then_variadic_args)
        {
            a->_First = ((std.aki*)(0));
            a->_Last = ((std.aki*)(0));
            return a;
        }
        internal static unsafe std.jy* fvd(std.jy* a, std._Facet_base* _Ptr)
        {
            a->_Ptr = ((void*)(_Ptr));
            return a;
        }
        internal static unsafe std.il* fve(std.il* a, Conf.PropertyModelBase* _Ptr)
        {
            a->_Ptr = ((void*)(_Ptr));
            return a;
        }
        /// <summary>
        /// Does nothing with either pointer.
        /// </summary>
        internal static unsafe void fvf(std.iz* _First, std.iz* _Last)
        {
        }
        /// <summary>
        /// Returns the byte distance from _First to _Last as an Int32. It is negative if _Last
        /// comes first.
        /// </summary>
        internal static unsafe Int32 fvg(sbyte* _First, sbyte* _Last)
        {
            Int32 _Tmp0 = ((Int32)((((nint)(sbyte*)_Last)) - ((nint)(sbyte*)_First)));
            return _Tmp0;
        }
        internal static unsafe sbyte** fvh(sbyte** _Arg)
        {
            sbyte** _Tmp0 = ((sbyte**)(_Arg));
            return _Tmp0;
        }
        /// <summary>
        /// Destroys a subtree. The right child is handled by recursion and the left child by the
        /// loop, so recursion depth follows right-hand paths only.
        /// </summary>
        internal static unsafe void fvl(std.akf* a, std.akg* _Al, std.akl* _Rootnode)
        {
            while (_Rootnode->_Isnil == 0)
            {
                fvl(a, _Al, _Rootnode->_Right);
                // The node is saved before moving left because fwg releases it, and its _Left
                // field could not be read afterwards.
                std.akl* _Tmp0 = _Rootnode;
                _Rootnode = _Rootnode->_Left;
                fwg(_Al, _Tmp0);
            }
        }
        internal static unsafe void fvn(std.akl** _Obj, std.akl** _Arg)
        {
            *_Obj = *((std.akl**)_Arg);
        }
        /// <summary>
        /// Stores the new facet pointer and returns the old one. fwf, fyu and gae perform the same
        /// exchange for other pointer types.
        /// </summary>
        internal static unsafe std._Facet_base* fvo(std._Facet_base** _Val, void** _New_val)
        {
            std._Facet_base* _Tmp0;
            std._Facet_base* _Result = *_Val;
            *_Val = *((std._Facet_base**)_New_val);
            _Tmp0 = _Result;
            return _Tmp0;
        }
        internal static unsafe sbyte* fvp(sbyte* _Ptr)
        {
            sbyte* _Tmp0 = ((sbyte*)(_Ptr));
            return _Tmp0;
        }
        /// <summary>
        /// Finds the first occurrence of the needle at or after _Start_at. It uses wmemchr to
        /// locate candidate first characters and wmemcmp to confirm them.
        /// </summary>
        internal static unsafe UInt32 fvq(char* _Haystack, UInt32 _Hay_size, UInt32 _Start_at, char* _Needle, UInt32 _Needle_size)
        {
            UInt32 _Tmp0;
            // Rejects needles longer than the haystack, and start positions past the last place a
            // full match could begin. With 6 characters and a needle of 2, starts above 4 return
            // UInt32.MaxValue.
            if (_Needle_size > _Hay_size || _Start_at > _Hay_size - _Needle_size)
            {
                _Tmp0 = UInt32.MaxValue;
            }
            else if (_Needle_size == 0u)
            {
                _Tmp0 = _Start_at;
            }
            else
            {
                // _End is one past the last valid match start, so wmemchr never proposes a
                // position where the needle would run off the end.
                char* _End = _Haystack + (_Hay_size - _Needle_size) + 1;
                char* _Match = _Haystack + _Start_at;
                while (true)
                {
                    // Worked example: in "abcabc", looking for "ca" from 0, _End is at index 5.
                    // wmemchr finds 'c' at index 2, wmemcmp confirms "ca", and the method returns
                    // 2.
                    _Match = wmemchr(_Match, *_Needle, (UInt32)(_End - _Match));
                    if (_Match == null)
                    {
                        _Tmp0 = UInt32.MaxValue;
                        break;
                    }
                    if (wmemcmp(_Match, _Needle, _Needle_size) == 0)
                    {
                        _Tmp0 = (UInt32)(_Match - _Haystack);
                        break;
                    }
                    // After a false candidate, the scan resumes one character later, so
                    // overlapping matches are still found.
                    _Match++;
                }
            }
            return _Tmp0;
        }
        /// <summary>
        /// Stores the buffer pointer in the first field of a. The stream methods below read it back
        /// with *((mem_buffer**)a).
        /// </summary>
        internal static unsafe akm* fvs(akm* a, mem_buffer* buf)
        {
            *((mem_buffer**)a) = buf;
            return a;
        }
        /// <summary>
        /// Makes the akm the first field of the write stream. Every akn writer below reaches the
        /// mem_buffer through this pointer.
        /// </summary>
        internal static unsafe akn* fvt(akn* a, akm* buf)
        {
            *((akm**)a) = buf;
            return a;
        }
        /// <summary>
        /// Calls cya only when _Mybuf is set, so a default-constructed object with no buffer passes
        /// through unchanged.
        /// </summary>
        internal static unsafe void fvu(std.ako* a)
        {
            if (a->_Mybuf != null)
            {
                cya(a->_Mybuf);
            }
        }
        /// <summary>
        /// Leaves the container with no head node and a size of 0. A head must be created, for
        /// example with fup, before the tree is walked.
        /// </summary>
        internal static unsafe std.akf* fvv(std.akf* a)
        {
            a->_Mypair._Myval2._Myhead = ((std.akl*)(0));
            a->_Mypair._Myval2._Mysize = 0;
            return a;
        }
        internal static unsafe std.akg* fvx(std.akg* a)
        {
            return a;
        }
        /// <summary>
        /// Counts bytes up to the first zero and copies that many through esj, so the terminator is
        /// not included. "ab" followed by a zero gives a count of 2.
        /// </summary>
        internal static unsafe std.ex* evd(std.ex* a, sbyte* _Ptr)
        {
            sbyte* _Cur = _Ptr;
            while (*_Cur != 0)
            {
                _Cur = _Cur + (1);
            }
            std.ex* _Tmp0;
            UInt32 _Count = (UInt32)(((Int32)((((nint)_Cur)) - ((nint)(sbyte*)_Ptr))));
            _Tmp0 = esj(a, _Ptr, _Count);
            return _Tmp0;
        }
        /// <summary>
        /// Reads _Ch as a 16-bit value and searches the first _Count characters for it. It returns
        /// the position, or whatever wmemchr gives when there is no match.
        /// </summary>
        internal static unsafe char* fvy(char* _First, UInt32 _Count, char* _Ch)
        {
            char* _Tmp0 = wmemchr(_First, (char)(*((ushort*)_Ch)), _Count);
            return _Tmp0;
        }
        internal static unsafe void fvz(akq* a)
        {
        }
        internal static unsafe akq* fwa(akq* a, mem_buffer* buf)
        {
            *((mem_buffer**)a) = buf;
            return a;
        }
        /// <summary>
        /// Copies the facet pointer from the slot into mbase_. The slot itself keeps its value.
        /// </summary>
        internal static unsafe std.kc* fwb(std.kc* a, std._Zero_then_variadic_args_t _Zero_then_variadic_args, std._Facet_base** _Val)
        {
            a->mbase_ = ((std._Facet_base*)(*_Val));
            return a;
        }
        internal static unsafe std.aki* fwc(std.aki* a, std._Zero_then_variadic_args_t _Zero_then_variadic_args, Conf.PropertyModelBase** _Val)
        {
            a->mchild_ = ((Conf.PropertyModelBase*)(*_Val));
            return a;
        }
        /// <summary>
        /// Writes the property model into the stream through fxg and returns the stream so writes
        /// can be chained. fwr is the same without the return value.
        /// </summary>
        internal static unsafe akn* fwd(akn* a, Conf.PropertyModel* data)
        {
            fxg(data, a);
            akn* _Tmp0 = a;
            return _Tmp0;
        }
        internal static unsafe std.akl* fwf(std.akl** _Val, std.akl** _New_val)
        {
            std.akl* _Tmp0;
            std.akl* _Result = *_Val;
            *_Val = *((std.akl**)_New_val);
            _Tmp0 = _Result;
            return _Tmp0;
        }
        internal static unsafe void fwh(std.akl** _Obj)
        {
        }
        /// <summary>
        /// Exchanges the two bytes in place. Passing the same address twice leaves the byte
        /// unchanged.
        /// </summary>
        internal static unsafe void fwi(sbyte* _Left, sbyte* _Right)
        {
            sbyte _Temp = *_Left;
            *_Left = *_Right;
            *_Right = _Temp;
        }
        internal static unsafe std.akl** fwj(std.akl** _Val)
        {
            std.akl** _Tmp0 = ((std.akl**)(_Val));
            return _Tmp0;
        }
        internal static unsafe std.akl** fwk(std.akl** _Arg)
        {
            std.akl** _Tmp0 = ((std.akl**)(_Arg));
            return _Tmp0;
        }
        internal static unsafe akr* fwl(akr* a, akm* buf)
        {
            *((akm**)a) = buf;
            return a;
        }
        internal static unsafe void fwm(akq* a)
        {
        }
        internal static unsafe void fwn(akq* a)
        {
        }
        internal static unsafe void fwo(akq* a)
        {
        }
        internal static unsafe std._Facet_base** fwp(std._Facet_base** _Arg)
        {
            std._Facet_base** _Tmp0 = ((std._Facet_base**)(_Arg));
            return _Tmp0;
        }
        internal static unsafe Conf.PropertyModelBase** fwq(Conf.PropertyModelBase** _Arg)
        {
            Conf.PropertyModelBase** _Tmp0 = ((Conf.PropertyModelBase**)(_Arg));
            return _Tmp0;
        }
        internal static unsafe void fwr(akn* stream, Conf.PropertyModel* data)
        {
            fxg(data, stream);
        }
        /// <summary>
        /// Fills the property model from the read stream through fxu. fxh is the version that
        /// returns nothing.
        /// </summary>
        internal static unsafe akr* fws(akr* a, Conf.PropertyModel* data)
        {
            fxu(data, a);
            akr* _Tmp0 = a;
            return _Tmp0;
        }
        internal static unsafe std.aks* fwt(std.aks* _Val)
        {
            std.aks* _Tmp0 = ((std.aks*)(_Val));
            return _Tmp0;
        }
        /// <summary>
        /// Ignores the allocator argument and always passes a count of 0 to fww.
        /// </summary>
        internal static unsafe void fwu(std.akg* _Unused, std.aks* _Ptr)
        {
            fww(_Ptr, 0u);
        }
        internal static unsafe sbyte* fwv(sbyte* _Arg)
        {
            sbyte* _Tmp0 = ((sbyte*)(_Arg));
            return _Tmp0;
        }
        /// <summary>
        /// Passes the same address to fxi twice, viewed once as a list and once as a next-link
        /// holder. fwz and fxc do the same for their own types.
        /// </summary>
        internal static unsafe void fwy(Conf.EntryTree* a)
        {
            std.akv* _list;
            std.akw* _next;
            _list = ((std.akv*)(a));
            _next = ((std.akw*)(a));
            fxi(_list, _next);
        }
        internal static unsafe void fwz(std.akt* a)
        {
            std.akv* _list;
            std.akw* _next;
            _list = ((std.akv*)(a));
            _next = ((std.akw*)(a));
            fxi(_list, _next);
        }
        internal static unsafe void fxa(akq* a)
        {
        }
        internal static unsafe void fxb(akq* a)
        {
        }
        internal static unsafe void fxc(std.aku* a)
        {
            std.akv* _list;
            std.akw* _next;
            _list = ((std.akv*)(a));
            _next = ((std.akw*)(a));
            fxi(_list, _next);
        }
        internal static unsafe std.akv* fxd(std.aku* a)
        {
            std.akv* _Tmp0 = ((std.akv*)(a));
            return _Tmp0;
        }
        internal static unsafe std.akw* fxe(std.aku* a)
        {
            std.akw* _Tmp0 = ((std.akw*)(a));
            return _Tmp0;
        }
        internal static unsafe std.akw* fxf(std.akx* a)
        {
            std.akw* _Tmp0 = ((std.akw*)(a));
            return _Tmp0;
        }
        internal static unsafe void fxh(akr* stream, Conf.PropertyModel* data)
        {
            fxu(data, stream);
        }
        internal static unsafe std.akv* fxj(std.akv* _Val)
        {
            std.akv* _Tmp0 = ((std.akv*)(_Val));
            return _Tmp0;
        }
        /// <summary>
        /// Writes a 4-byte length and then that many raw bytes. "hello" produces the Int32 5
        /// followed by 5 bytes, with no terminator, so the reader must read the length first.
        /// </summary>
        internal static unsafe akn* fxk(akn* a, std.ex* data)
        {
            sbyte* _Ptr;
            Int32 _Tmp0 = data->_Mysize;
            akn* _Tmp3;
            akm* _Tmp1, _Tmp2;
            Int32 nLength = _Tmp0;
            _Tmp2 = *((akm**)a);
            *((Int32*)fqb(*((mem_buffer**)_Tmp2), ((Int32)4))) = nLength;
            _Ptr = ((sbyte*)(data));
            if (data->_Myres > 15)
            {
                _Ptr = data->_Bx._Ptr;
            }
            _Tmp1 = *((akm**)a);
            fxp(_Tmp1, _Ptr, nLength);
            _Tmp3 = a;
            return _Tmp3;
        }
        /// <summary>
        /// Copies the Int32 into the next 4 bytes of the buffer.
        /// </summary>
        internal static unsafe akn* fxk(akn* a, Int32* data)
        {
            akn* _Tmp1;
            akm* _Tmp0 = *((akm**)a);
            (*(((Int32*)fqb(*((mem_buffer**)_Tmp0), ((Int32)4))))) = *data;
            _Tmp1 = a;
            return _Tmp1;
        }
        /// <summary>
        /// Writes the bool as its single underlying byte.
        /// </summary>
        internal static unsafe akn* fxk(akn* a, bool* data)
        {
            akn* _Tmp1;
            akm* _Tmp0 = *((akm**)a);
            (*(((byte*)fqb(*((mem_buffer**)_Tmp0), ((Int32)1))))) = *((byte*)data);
            _Tmp1 = a;
            return _Tmp1;
        }
        /// <summary>
        /// Returns false for every stream, without reading a.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool fxl(akn* a)
        {
            bool _Tmp0 = false;
            return _Tmp0;
        }
        internal static unsafe void fxm(akm* a, sbyte* data, Int32 size)
        {
            fxp(a, data, size);
        }
        internal static unsafe void fxn(akm* a)
        {
        }
        /// <summary>
        /// Writes n as a 4-byte value, like the Int32 overload of fxk.
        /// </summary>
        internal static unsafe void fxo(akm* a, Int32 n)
        {
            (*(((Int32*)fqb(*((mem_buffer**)a), 4)))) = n;
        }
        /// <summary>
        /// Returns a pointer to the next n bytes that fqb provides, for callers that fill or read
        /// the bytes themselves.
        /// </summary>
        internal static unsafe void* fxq(akq* a, Int32 n)
        {
            void* _Tmp0 = fqb(*((mem_buffer**)a), n);
            return _Tmp0;
        }
        internal static unsafe void fxx(akm* a, Int32* data)
        {
            (*(((Int32*)fqb(*((mem_buffer**)a), 4)))) = *data;
        }
        internal static unsafe void fxy(akm* a, bool* data)
        {
            (*(((byte*)fqb(*((mem_buffer**)a), 1)))) = *((byte*)data);
        }
        /// <summary>
        /// Two iterators differ exactly when they refer to different nodes. fyj is the matching
        /// equality test.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool fxz(std.agc* a, std.agc* _Right)
        {
            bool _Tmp0 = !(a->_Ptr == _Right->_Ptr);
            return _Tmp0;
        }
        /// <summary>
        /// A node's stored value begins 16 bytes after the node's start.
        /// </summary>
        internal static unsafe std.sn* fyb(std.agc* a)
        {
            std.sn* _Tmp0 = ((std.sn*)((byte*)a->_Ptr + 16));
            return _Tmp0;
        }
        /// <summary>
        /// Reads the next 4 bytes from the buffer into *data. This mirrors the Int32 overload of
        /// fxk on the writing side.
        /// </summary>
        internal static unsafe akr* fyc(akr* a, Int32* data)
        {
            akr* _Tmp1;
            akm* _Tmp0 = *((akm**)a);
            (*(((Int32*)data))) = *(((Int32*)fqb(*((mem_buffer**)_Tmp0), ((Int32)4))));
            _Tmp1 = a;
            return _Tmp1;
        }
        /// <summary>
        /// Copies one raw byte into the bool without normalizing it, so a stored byte other than 0
        /// or 1 reaches the bool unchanged.
        /// </summary>
        internal static unsafe akr* fyc(akr* a, bool* data)
        {
            akr* _Tmp1;
            akm* _Tmp0 = *((akm**)a);
            (*(((byte*)data))) = *(((byte*)fqb(*((mem_buffer**)_Tmp0), ((Int32)1))));
            _Tmp1 = a;
            return _Tmp1;
        }
        /// <summary>
        /// Returns true for every stream.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool fyd(akr* a)
        {
            bool _Tmp0 = true;
            return _Tmp0;
        }
        /// <summary>
        /// The length prefix counts bytes, not characters, because each char takes 2 bytes. "abc"
        /// is written as the Int32 6 followed by 6 bytes.
        /// </summary>
        internal static unsafe akn* fye(akn* a, std.ey* data)
        {
            char* _Ptr;
            Int32 _Tmp0 = data->_Mysize * sizeof(char);
            akn* _Tmp3;
            akm* _Tmp1, _Tmp2;
            Int32 nLength = _Tmp0;
            _Tmp2 = *((akm**)a);
            *((Int32*)fqb(*((mem_buffer**)_Tmp2), ((Int32)4))) = nLength;
            _Ptr = ((char*)(data));
            if (data->_Myres > 7)
            {
                _Ptr = data->_Bx._Ptr;
            }
            _Tmp1 = *((akm**)a);
            fxp(_Tmp1, ((sbyte*)_Ptr), nLength);
            _Tmp3 = a;
            return _Tmp3;
        }
        internal static unsafe UInt32 fyg(std.qq* a)
        {
            UInt32 _Tmp0 = ((UInt32)(a->_Mysize));
            return _Tmp0;
        }
        /// <summary>
        /// Sets the iterator to the head sentinel and registers it with the container through dgr.
        /// The returned iterator marks the end position.
        /// </summary>
        internal static unsafe std.agc* fyh(std.qq* a, std.agc* _Pnodeval)
        {
            std.rh* _list;
            _Pnodeval->_Ptr = ((std.sh*)(a->_Myhead));
            _list = ((std.rh*)(a));
            dgr((std._Iterator_base0*)(_Pnodeval), ((void*)(_list)));
            std.agc* _Tmp0 = _Pnodeval;
            return _Tmp0;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool fyj(std.agc* a, std.agc* _Right)
        {
            bool _Tmp0 = a->_Ptr == _Right->_Ptr;
            return _Tmp0;
        }
        internal static unsafe std.agc* fya(std.agc* a)
        {
            fyo(((std.age*)(a)));
            std.agc* _Tmp0 = a;
            return _Tmp0;
        }
        internal static unsafe void fyk(akm* a, sbyte* data, Int32 size)
        {
            fyp(a, data, size);
        }
        /// <summary>
        /// Tests the count before decrementing it, which makes the method a loop guard. A count of
        /// 2 returns false and leaves 1, while a count of 0 returns true and leaves −1.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool fyl(akm* a, Int32* n)
        {
            Int32 _Curr = *n;
            *n = *n - 1;
            bool _Tmp0 = _Curr <= 0;
            return _Tmp0;
        }
        /// <summary>
        /// Reads a 4-byte count from the buffer. It is typically used before a countdown with fyl.
        /// </summary>
        internal static unsafe void fym(akm* a, Int32* n)
        {
            *n = *(((Int32*)fqb(*((mem_buffer**)a), 4)));
        }
        /// <summary>
        /// Returns the char storage of a, using 7 as the inline limit.
        /// </summary>
        internal static unsafe char* fyn(std.ey* a)
        {
            char* _Ptr;
            _Ptr = ((char*)(a));
            if (a->_Myres > 7)
            {
                _Ptr = a->_Bx._Ptr;
            }
            char* _Tmp0 = _Ptr;
            return _Tmp0;
        }
        /// <summary>
        /// Writes a Value through fzh and returns the stream. fzb is the same without the return
        /// value.
        /// </summary>
        internal static unsafe akn* fyq(akn* a, Conf.Value* data)
        {
            fzh(data, a);
            akn* _Tmp0 = a;
            return _Tmp0;
        }
        internal static unsafe std.aky* fyu(std.aky** _Val, std.aky** _New_val)
        {
            std.aky* _Tmp0;
            std.aky* _Result = *_Val;
            *_Val = *((std.aky**)_New_val);
            _Tmp0 = _Result;
            return _Tmp0;
        }
        internal static unsafe void fyw(std.aky** _Obj)
        {
        }
        /// <summary>
        /// Reads 4 bytes into *data. fyy reads one byte into the bool.
        /// </summary>
        internal static unsafe void fyx(akm* a, Int32* data)
        {
            (*(((Int32*)data))) = *(((Int32*)fqb(*((mem_buffer**)a), 4)));
        }
        internal static unsafe void fyy(akm* a, bool* data)
        {
            (*(((byte*)data))) = *(((byte*)fqb(*((mem_buffer**)a), 1)));
        }
        /// <summary>
        /// Empties the tree by destroying every node below the root and then relinking the head to
        /// itself with size 0. The head itself survives, so the container can be reused afterwards.
        /// </summary>
        internal static unsafe void fza(std.qq* a)
        {
            std.sh* _Head;
            std.sh* _Pnode;
            std.rh* _list = ((std.rh*)(a));
            _Head = _list->_Myhead;
            _Pnode = _Head->_Parent;
            while (_Pnode->_Isnil == 0)
            {
                // Each node's right subtree is released before the node, and the left pointer is
                // captured before eaq frees the node.
                dwx(((std.rh*)(a)), ((std.ri*)(a)), _Pnode->_Right);
                std.sh* _Tmp0 = _Pnode;
                _Pnode = _Pnode->_Left;
                eaq(((std.ri*)(a)), _Tmp0);
            }
            // The sentinel is reset only after all nodes are gone, because the loop reaches the
            // root through _Head->_Parent.
            _Head->_Right = _Head;
            _Head->_Parent = _Head;
            _Head->_Left = _Head;
            _list->_Mysize = 0;
        }
        /// <summary>
        /// Does the same as the agc overload for an agb iterator: it points at the head sentinel
        /// and is registered with the container.
        /// </summary>
        internal static unsafe std.agb* fyh(std.qq* a, std.agb* _Pnodeval)
        {
            std.rh* _list;
            _Pnodeval->_Ptr = ((std.sh*)(a->_Myhead));
            _list = ((std.rh*)(a));
            dgr((std._Iterator_base0*)(_Pnodeval), ((void*)(_list)));
            std.agb* _Tmp0 = _Pnodeval;
            return _Tmp0;
        }
        internal static unsafe void fzb(akn* stream, Conf.Value* data)
        {
            fzh(data, stream);
        }
        /// <summary>
        /// Reads a map entry in the order it was written: first the key string at the entry's
        /// start, then the Value that sits 24 bytes later.
        /// </summary>
        internal static unsafe void fzd(akr* stream, std.sn* data)
        {
            Conf.Value* _Val;
            fyc(stream, ((std.ex*)(data)));
            _Val = ((Conf.Value*)((byte*)data + 24));
            gab(_Val, stream);
        }
        internal static unsafe std.ala* fzf(std.ala* _Val)
        {
            std.ala* _Tmp0 = ((std.ala*)(_Val));
            return _Tmp0;
        }
        internal static unsafe void fzg(std.akw* _Unused, std.ala* _Ptr)
        {
        }
        /// <summary>
        /// Loads the Value from the stream through gab and returns the stream. fzo is the same
        /// without the return value.
        /// </summary>
        internal static unsafe akr* fzi(akr* a, Conf.Value* data)
        {
            gab(data, a);
            akr* _Tmp0 = a;
            return _Tmp0;
        }
        /// <summary>
        /// Returns the object held in mValue_ as a ValueInterface pointer.
        /// </summary>
        internal static unsafe Conf.ValueInterface* fzk(std.alb* a)
        {
            Conf.ValueInterface* _Tmp0 = ((Conf.ValueInterface*)(a->mValue_));
            return _Tmp0;
        }
        internal static unsafe void fzo(akr* stream, Conf.Value* data)
        {
            gab(data, stream);
        }
        internal static unsafe std.ald* fzr(std.alc* a)
        {
            std.ald* _Tmp0 = ((std.ald*)(a));
            return _Tmp0;
        }
        /// <summary>
        /// The bool payload is the byte 4 bytes into a ValueBool. Those fixed offsets (4 for bool
        /// and int, 8 for double, 4 for the string) must match the object layout, or the wrong
        /// bytes are written.
        /// </summary>
        internal static unsafe akn* fzt(akn* a, Conf.ValueBool* data)
        {
            akn* _Tmp1;
            akm* _Tmp0 = *((akm**)a);
            (*(((byte*)fqb(*((mem_buffer**)_Tmp0), ((Int32)1))))) = *(((byte*)data + 4));
            _Tmp1 = a;
            return _Tmp1;
        }
        internal static unsafe akn* fzu(akn* a, Conf.ValueInt* data)
        {
            akn* _Tmp1;
            akm* _Tmp0 = *((akm**)a);
            (*(((Int32*)fqb(*((mem_buffer**)_Tmp0), ((Int32)4))))) = *((Int32*)((byte*)data + 4));
            _Tmp1 = a;
            return _Tmp1;
        }
        /// <summary>
        /// The double is read from offset 8 and written as 8 bytes.
        /// </summary>
        internal static unsafe akn* fzv(akn* a, Conf.ValueDouble* data)
        {
            akn* _Tmp1;
            akm* _Tmp0 = *((akm**)a);
            (*(((double*)fqb(*((mem_buffer**)_Tmp0), ((Int32)8))))) = *((double*)((byte*)data + 8));
            _Tmp1 = a;
            return _Tmp1;
        }
        /// <summary>
        /// Writes the string found 4 bytes into the object through fxr.
        /// </summary>
        internal static unsafe akn* fzw(akn* a, Conf.ValueGString* data)
        {
            fxr(a, ((std.ey*)((byte*)data + 4)));
            akn* _Tmp0 = a;
            return _Tmp0;
        }
        /// <summary>
        /// The multiplexed types serialize themselves through gbu, gbv, gbw and gbx. These wrappers
        /// only return the stream for chaining.
        /// </summary>
        internal static unsafe akn* fzx(akn* a, Conf.ValueMultiplexedBool* data)
        {
            gbu(data, a);
            akn* _Tmp0 = a;
            return _Tmp0;
        }
        internal static unsafe akn* fzy(akn* a, Conf.ValueMultiplexedGString* data)
        {
            gbv(data, a);
            akn* _Tmp0 = a;
            return _Tmp0;
        }
        internal static unsafe akn* fzz(akn* a, Conf.ValueMultiplexedInt* data)
        {
            gbw(data, a);
            akn* _Tmp0 = a;
            return _Tmp0;
        }
        internal static unsafe akn* gaa(akn* a, Conf.ValueMultiplexedDouble* data)
        {
            gbx(data, a);
            akn* _Tmp0 = a;
            return _Tmp0;
        }
        internal static unsafe Conf.ValueInterface* gae(Conf.ValueInterface** _Val, Conf.ValueInterface** _New_val)
        {
            Conf.ValueInterface* _Tmp0;
            Conf.ValueInterface* _Result = *_Val;
            *_Val = *((Conf.ValueInterface**)_New_val);
            _Tmp0 = _Result;
            return _Tmp0;
        }
        /// <summary>
        /// The no_refs argument is never read. Each of these overloads writes the same bytes as the
        /// corresponding fzt to gaa method.
        /// </summary>
        internal static unsafe void gag(no_refs* _Unused, akn* stream, Conf.ValueBool* data)
        {
            akm* _Tmp0 = *((akm**)stream);
            (*(((byte*)fqb(*((mem_buffer**)_Tmp0), ((Int32)1))))) = *(((byte*)data + 4));
        }
        internal static unsafe void gah(no_refs* _Unused, akn* stream, Conf.ValueInt* data)
        {
            akm* _Tmp0 = *((akm**)stream);
            (*(((Int32*)fqb(*((mem_buffer**)_Tmp0), ((Int32)4))))) = *((Int32*)((byte*)data + 4));
        }
        internal static unsafe void gai(no_refs* _Unused, akn* stream, Conf.ValueDouble* data)
        {
            akm* _Tmp0 = *((akm**)stream);
            (*(((double*)fqb(*((mem_buffer**)_Tmp0), ((Int32)8))))) = *((double*)((byte*)data + 8));
        }
        internal static unsafe void gaj(no_refs* _Unused, akn* stream, Conf.ValueGString* data)
        {
            fxr(stream, ((std.ey*)((byte*)data + 4)));
        }
        internal static unsafe void gak(no_refs* _Unused, akn* stream, Conf.ValueMultiplexedBool* data)
        {
            gbu(data, stream);
        }
        internal static unsafe void gal(no_refs* _Unused, akn* stream, Conf.ValueMultiplexedGString* data)
        {
            gbv(data, stream);
        }
        internal static unsafe void gam(no_refs* _Unused, akn* stream, Conf.ValueMultiplexedInt* data)
        {
            gbw(data, stream);
        }
        internal static unsafe void gan(no_refs* _Unused, akn* stream, Conf.ValueMultiplexedDouble* data)
        {
            gbx(data, stream);
        }
        /// <summary>
        /// Same writes as fzt through gaa, offered under another name. Each returns the stream.
        /// </summary>
        internal static unsafe akn* gaq(akn* a, Conf.ValueBool* data)
        {
            akn* _Tmp1;
            akm* _Tmp0 = *((akm**)a);
            (*(((byte*)fqb(*((mem_buffer**)_Tmp0), ((Int32)1))))) = *(((byte*)data + 4));
            _Tmp1 = a;
            return _Tmp1;
        }
        internal static unsafe akn* gar(akn* a, Conf.ValueInt* data)
        {
            akn* _Tmp1;
            akm* _Tmp0 = *((akm**)a);
            (*(((Int32*)fqb(*((mem_buffer**)_Tmp0), ((Int32)4))))) = *((Int32*)((byte*)data + 4));
            _Tmp1 = a;
            return _Tmp1;
        }
        internal static unsafe akn* gas(akn* a, Conf.ValueDouble* data)
        {
            akn* _Tmp1;
            akm* _Tmp0 = *((akm**)a);
            (*(((double*)fqb(*((mem_buffer**)_Tmp0), ((Int32)8))))) = *((double*)((byte*)data + 8));
            _Tmp1 = a;
            return _Tmp1;
        }
        internal static unsafe akn* gat(akn* a, Conf.ValueGString* data)
        {
            fxr(a, ((std.ey*)((byte*)data + 4)));
            akn* _Tmp0 = a;
            return _Tmp0;
        }
        internal static unsafe akn* gau(akn* a, Conf.ValueMultiplexedBool* data)
        {
            gbu(data, a);
            akn* _Tmp0 = a;
            return _Tmp0;
        }
        internal static unsafe akn* gav(akn* a, Conf.ValueMultiplexedGString* data)
        {
            gbv(data, a);
            akn* _Tmp0 = a;
            return _Tmp0;
        }
        internal static unsafe akn* gaw(akn* a, Conf.ValueMultiplexedInt* data)
        {
            gbw(data, a);
            akn* _Tmp0 = a;
            return _Tmp0;
        }
        internal static unsafe akn* gax(akn* a, Conf.ValueMultiplexedDouble* data)
        {
            gbx(data, a);
            akn* _Tmp0 = a;
            return _Tmp0;
        }
        /// <summary>
        /// These overloads load the stored value from the stream into the pointed object.
        /// </summary>
        internal static unsafe akr* gay(akr* a, Conf.ValueBool** data)
        {
            // data is dereferenced once, so Load receives the object itself. The caller's pointer
            // slot is left unchanged.
            Load(a, *data);
            akr* _Tmp0 = a;
            return _Tmp0;
        }
        internal static unsafe akr* gaz(akr* a, Conf.ValueInt** data)
        {
            Load(a, *data);
            akr* _Tmp0 = a;
            return _Tmp0;
        }
        internal static unsafe akr* gba(akr* a, Conf.ValueDouble** data)
        {
            Load(a, *data);
            akr* _Tmp0 = a;
            return _Tmp0;
        }
        internal static unsafe akr* gbb(akr* a, Conf.ValueGString** data)
        {
            Load(a, *data);
            akr* _Tmp0 = a;
            return _Tmp0;
        }
        internal static unsafe akr* gbc(akr* a, Conf.ValueMultiplexedBool** data)
        {
            Load(a, *data);
            akr* _Tmp0 = a;
            return _Tmp0;
        }
        internal static unsafe akr* gbd(akr* a, Conf.ValueMultiplexedGString** data)
        {
            Load(a, *data);
            akr* _Tmp0 = a;
            return _Tmp0;
        }
        internal static unsafe akr* gbe(akr* a, Conf.ValueMultiplexedInt** data)
        {
            Load(a, *data);
            akr* _Tmp0 = a;
            return _Tmp0;
        }
        internal static unsafe akr* gbf(akr* a, Conf.ValueMultiplexedDouble** data)
        {
            Load(a, *data);
            akr* _Tmp0 = a;
            return _Tmp0;
        }
        /// <summary>
        /// Same writes as gaq through gaw, without returning the stream.
        /// </summary>
        internal static unsafe void gbg(akn* stream, Conf.ValueBool* data)
        {
            akm* _Tmp0 = *((akm**)stream);
            (*(((byte*)fqb(*((mem_buffer**)_Tmp0), ((Int32)1))))) = *(((byte*)data + 4));
        }
        internal static unsafe void gbh(akn* stream, Conf.ValueInt* data)
        {
            akm* _Tmp0 = *((akm**)stream);
            (*(((Int32*)fqb(*((mem_buffer**)_Tmp0), ((Int32)4))))) = *((Int32*)((byte*)data + 4));
        }
        internal static unsafe void gbi(akn* stream, Conf.ValueDouble* data)
        {
            akm* _Tmp0 = *((akm**)stream);
            (*(((double*)fqb(*((mem_buffer**)_Tmp0), ((Int32)8))))) = *((double*)((byte*)data + 8));
        }
        internal static unsafe void gbj(akn* stream, Conf.ValueGString* data)
        {
            fxr(stream, ((std.ey*)((byte*)data + 4)));
        }
        internal static unsafe void gbk(akn* stream, Conf.ValueMultiplexedBool* data)
        {
            gbu(data, stream);
        }
        internal static unsafe void gbl(akn* stream, Conf.ValueMultiplexedGString* data)
        {
            gbv(data, stream);
        }
        /// <summary>
        /// Delegates to gbw, like gam and gaw.
        /// </summary>
        internal static unsafe void gbm(akn* stream, Conf.ValueMultiplexedInt* data)
        {
            gbw(data, stream);
        }
    }
}
