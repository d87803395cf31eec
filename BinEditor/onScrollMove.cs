/*
 * Declares the callback signature for grid scroll moves, receiving the new position.
 */
using System;

namespace BinEditor
{
    public delegate void onBinAsciiGridScrollMove(Int32 position);
}
