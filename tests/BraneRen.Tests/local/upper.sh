#!/bin/sh
# writes its arguments in capitals
echo "$*" | tr a-z A-Z
