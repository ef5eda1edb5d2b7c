#!/bin/bash
# Builds the C stand-ins of the native DLLs into the .so files that src/InterOpVALMEVIO.dll.config maps, in folder $1.
set -e
src=$(dirname "$0")
mkdir -p "$1"
gcc -shared -fPIC -o "$1/libkernel32.so" "$src/kernel32.c"
gcc -shared -fPIC -o "$1/libuser32.so" "$src/user32.c"
gcc -shared -fPIC -o "$1/libBmInterOpRevitProject.so" "$src/converter.c" $(pkg-config --cflags --libs libxml-2.0)
gcc -shared -fPIC -o "$1/libCompress.so" "$src/compress.c" $(pkg-config --cflags --libs libzip)
