/*
 * Plain holder pairing a message string with an integer position.
 */
using System;

namespace com.amazon.kcp.reader.models
{
    public class ServerLastPageReadDesc
    {
        public String message;
        public int position;
    }
}
