/*
 * Exception subclass that only passes a message to the base constructor.
 */
using System;


namespace FIX
{
public class ObjectStateException : Exception
{
    public ObjectStateException(string message) : base(message) { }

}//class ObjectStateException


}//namespace
