#!/usr/bin/env bash
# Builds the native shim (libsqliteinterop.so) and System.Data.SQLite.dll.config into $2,
# mapping every import of the managed System.Data.SQLite.dll ($1) onto libsqlite3 and the shim.
set -euo pipefail
DLL=$1; OUT=$2
mkdir -p "$OUT"
gcc -shared -fPIC -O2 -o "$OUT/libsqliteinterop.so" "$(dirname "$0")/interop.c" -lsqlite3
{
  echo '<configuration>'
  echo '  <dllmap dll="SQLite.Interop.dll" target="libsqlite3.so.0">'
  monodis --implmap "$DLL" | sed -nE 's/.*::([A-Za-z0-9_]+)\(.*\((SI[0-9a-f]+) SQLite\.Interop\.dll\)$/\1 \2/p' |
  while read -r name entry; do
    case $name in
      *_interop|interop_*) echo "    <dllentry dll=\"libsqliteinterop.so\" name=\"$entry\" target=\"$name\" />"; continue ;;
      sqlite3_config_*) name=sqlite3_config ;;
      sqlite3_db_config_*) name=sqlite3_db_config ;;
      sqlite3_bind_uint) name=sqlite3_bind_int ;;
      sqlite3_bind_uint64) name=sqlite3_bind_int64 ;;
      sqlite3_db_filename_bytes) name=sqlite3_db_filename ;;
    esac
    echo "    <dllentry dll=\"libsqlite3.so.0\" name=\"$entry\" target=\"$name\" />"
  done
  echo '  </dllmap>'
  echo '</configuration>'
} > "$OUT/System.Data.SQLite.dll.config"
