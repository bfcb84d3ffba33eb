// Stand-in for the C++ library code the module was linked with (std::string, the std::set<HWND>
// tree, std::locale and ATL's AtlThrow), written against the layouts Module.cs reads: a string
// keeps its text at +4 (on the heap from capacity 16), its size at +20 and its capacity at +24; a
// tree node keeps left +0, parent +4, right +8, value +12 and the nil flag at +17.
using System;
using System.Runtime.InteropServices;

internal partial class Module {
	// std::string::assign(const char*, count). memmove keeps a source inside the string intact.
	public static unsafe std.basic_string* StringAssign(std.basic_string* e, sbyte* _Ptr, uint _Count)
	{
		if ((uint)(*(int*)((byte*)e + 24)) < _Count)
		{
			sbyte* buffer = AllocatorAllocate(null, _Count + 1);
			memmove(buffer, _Ptr, _Count);
			StringTidy(e);
			*(sbyte**)((byte*)e + 4) = buffer;
			*(int*)((byte*)e + 24) = (int)_Count;
		}
		else
		{
			memmove(StringData(e), _Ptr, _Count);
		}
		*(int*)((byte*)e + 20) = (int)_Count;
		StringData(e)[_Count] = 0;
		return (e);
	}
	// std::string::assign(const string&, offset, count).
	public static unsafe std.basic_string* StringAssign(std.basic_string* e, std.basic_string* _Right, uint _Roff, uint _Count)
	{
		uint size = StringSize(_Right);
		if (size < _Roff)
		{
			throw new ArgumentOutOfRangeException("_Roff");
		}
		return StringAssign(e, StringCStr(_Right) + _Roff, Math.Min(_Count, size - _Roff));
	}
	// std::locale::_Locimp::_Incref: its reference count is at +4.
	public static unsafe void LocaleIncref(int implementation)
	{
		System.Threading.Interlocked.Increment(ref *(int*)((byte*)implementation + 4));
	}
	// The tree iterator's ++: the next node in order.
	public static unsafe void ConstIteratorInc(std._Tree.const_iterator* e)
	{
		std._Tree_nod._Node* node = ConstIteratorNode(e);
		if (*NodeIsNil(node) != 0)
		{
			return;
		}
		if (*NodeIsNil(*NodeRight(node)) == 0)
		{
			node = *NodeRight(node);
			while (*NodeIsNil(*NodeLeft(node)) == 0)
			{
				node = *NodeLeft(node);
			}
		}
		else
		{
			std._Tree_nod._Node* parent;
			while (*NodeIsNil(parent = *NodeParent(node)) == 0 && node == *NodeRight(parent))
			{
				node = parent;
			}
			node = parent;
		}
		*(std._Tree_nod._Node**)e = node;
	}
	// The tree iterator's --: the previous node; from end(), the rightmost one.
	public static unsafe void ConstIteratorDec(std._Tree.const_iterator* e)
	{
		std._Tree_nod._Node* node = ConstIteratorNode(e);
		if (*NodeIsNil(node) != 0)
		{
			node = *NodeRight(node);
		}
		else if (*NodeIsNil(*NodeLeft(node)) == 0)
		{
			node = *NodeLeft(node);
			while (*NodeIsNil(*NodeRight(node)) == 0)
			{
				node = *NodeRight(node);
			}
		}
		else
		{
			std._Tree_nod._Node* parent;
			while (*NodeIsNil(parent = *NodeParent(node)) == 0 && node == *NodeLeft(parent))
			{
				node = parent;
			}
			if (*NodeIsNil(parent) == 0)
			{
				node = parent;
			}
		}
		*(std._Tree_nod._Node**)e = node;
	}
	// The tree's lower bound: the first node whose key is not less than the key, else the head.
	public static unsafe std._Tree_nod._Node* TreeLbound(std._Tree* e, HWND__** _Keyval)
	{
		std._Tree_nod._Node* node = *TreeRoot(e);
		std._Tree_nod._Node* where = *(std._Tree_nod._Node**)((byte*)e + 4);
		while (*NodeIsNil(node) == 0)
		{
			if (HandleLess(null, NodeValue(node), _Keyval))
			{
				node = *NodeRight(node);
			}
			else
			{
				where = node;
				node = *NodeLeft(node);
			}
		}
		return where;
	}
	// The tree's upper bound: the first node whose key is greater than the key, else the head.
	public static unsafe std._Tree_nod._Node* TreeUbound(std._Tree* e, HWND__** _Keyval)
	{
		std._Tree_nod._Node* node = *TreeRoot(e);
		std._Tree_nod._Node* where = *(std._Tree_nod._Node**)((byte*)e + 4);
		while (*NodeIsNil(node) == 0)
		{
			if (HandleLess(null, _Keyval, NodeValue(node)))
			{
				where = node;
				node = *NodeLeft(node);
			}
			else
			{
				node = *NodeRight(node);
			}
		}
		return where;
	}
	// std::_Distance for bidirectional iterators: adds the steps from _First to _Last.
	public static unsafe void Distance(std._Tree.iterator _First, std._Tree.iterator _Last, uint* _Off, std.bidirectional_iterator_tag __unnamed003)
	{
		for (; _First._Ptr != _Last._Ptr; IteratorIncrement(&_First))
		{
			++*_Off;
		}
	}
	// ATL's AtlThrow: raises the HRESULT.
	public static void AtlThrow(int hr)
	{
		throw new COMException(null, hr);
	}
}
