/*
 * Keeps reusable instances on a stack. Fetch pops one, or creates a new one when the stack is
 * empty. Return pushes back whatever it is given, without checking for duplicates.
 */
using System;
using System.Collections.Generic;

namespace Calvovio.EvMemory
{
    public class EvPool<T> where T : new()
    {
        private Stack<T> m_stack;

        public EvPool()
        {
            m_stack = new Stack<T>();
        }

        public EvPool(Int32 size)
        {
            m_stack = new Stack<T>(size);

            for (int i = 0; i < size; i++)
                m_stack.Push(new T());
        }

        public T Fetch()
        {
            if (m_stack.Count > 0)
                return m_stack.Pop();
            else
                return new T();
        }

        public void Return(T item)
        {
            m_stack.Push(item);
        }
    }
}
