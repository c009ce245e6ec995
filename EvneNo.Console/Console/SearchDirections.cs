/*
 * Search direction flags; Both = Up | Down = 3.
 */
using System;

namespace EvneNo.Console {
  [Flags]
  public enum SearchDirections {
    Up = 1,
    Down = 2,
    Both = Up | Down,
  }
}
