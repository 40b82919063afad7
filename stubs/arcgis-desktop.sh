#!/usr/bin/env bash
# Stand-in for what these machines lack: an ArcGIS Desktop 10.x install (its key in Mono's file
# registry and its bin/RasterFormats.dat), and the native GDAL driver DLLs that ship beside the
# utility (placeholders whose content is their own file name).
# Usage: stubs/arcgis-desktop.sh FOLDER VERSION EXE_FOLDER, then run with
# MONO_REGISTRY_PATH=FOLDER/registry.
set -e
mkdir -p "$1"
folder=$(cd "$1" && pwd)
version=$2
install="$folder/Desktop$version"
key="$folder/registry/LocalMachine/software/esri/desktop$version"
mkdir -p "$key" "$install/bin"
cat > "$key/values.xml" <<XML
<values>
<value name="InstallDir" type="string">$install</value>
<value name="Version" type="string">$version</value>
</values>
XML
echo '<e on="y" nm="Tagged Image File Format" ex="*.tif" et="TIFF" at="0x27" />' > "$install/bin/RasterFormats.dat"
minor=$(cut -d. -f2 <<< "$version")
if [ "$minor" = 0 ]; then driver=gdal_PICT16.dll; else driver=gdal_PICT18_10_$minor.dll; fi
printf '%s' "$driver" > "$3/$driver"
